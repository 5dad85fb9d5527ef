/*
 * Presents one database table as a cube-like model. Each column is a dimension with one hierarchy
 * of its own name. Its levels are "(All)" and the column itself, and its members are the column's
 * distinct values. UIDs are bracketed names joined by dots, built as each object is constructed
 * from its parent. table_cube_interface builds the SQL for these lookups and runs each statement
 * as a short job in MyDB for the stored wsid. Callers set TableName before table-based calls.
 */
using System.Data;
using System.Collections;
using System;
using edu.zennelor.Zaldetor.Jobs;

namespace ms.aq.cview.util
{
	/// <summary>
	/// an object of the cube... dimension,hierarchy,member, level
	/// </summary>
	public abstract class VObject
	{
		/// <summary>
		/// Set by each subclass constructor from its parent's UID. For example, column ra yields
		/// the hierarchy UID "[ra].[ra]".
		/// </summary>
		public string UID;
		public string Name;
        protected VObject()
        { }
    }
    public class VDimension : VObject
    {
        public VDType Type;
        public string Relations;
        public string PKey;
        public VDimension(string name, VDType vdt, string relations, string pkeyh)
        {
            // The name is wrapped in brackets as given, without escaping.
            Name = name; UID = "[" + name + "]"; Type = vdt;
            Relations = relations; PKey = pkeyh;
        }
    }

    public class VHierarchy : VObject
    {
        public VHType Type;
        public VDimension ParentDimension;
        public string TableMap;
        public VHierarchy(string name, VDimension pd, string tm, VHType vht)
        {
            Name = name; ParentDimension = pd; TableMap = tm;
            // Requires a non-null parent dimension, whose UID prefixes this one.
            Type = vht; UID = pd.UID + ".[" + name + "]";
        }
    }
    public class VMember : VObject
    {
        public VHierarchy ParentHierachy;
        public VLevel ParentLevel;
        public VMember(string name, VHierarchy ph, VLevel pl)
        {
            Name = name; ParentHierachy = ph; ParentLevel = pl;
            // The hierarchy is used when given; otherwise the level's UID is used. If both are
            // null, a NullReferenceException is thrown.
            UID = ph != null ? ph.UID + ".[" + name + "]" : pl.UID + ".[" + name + "]";
        }
    }

    public class VLevel : VObject
    {
        public string Prefix;
        public int LevelNum;
        public string ColumnMap;
        public VHierarchy ParentHierarchy;

        /// <param name="name">unqualified level name</param>
        public VLevel(string name, int levelnum, string prefix, string columnmap, VHierarchy ph)
        {
            Name = name;
            LevelNum = levelnum;
            Prefix = prefix;
            ColumnMap = columnmap;
            ParentHierarchy = ph;
            // Requires a non-null hierarchy. For example, level 1 of column ra gets
            // "[ra].[ra].[ra]".
            UID = ph.UID + ".[" + name + "]";
        }
    }

    // eg mydb.iu_2mass_cat
    public class table_cube_interface
    {
        public string TableName;
        private long wsid;
        /// <summary>
        /// Job client used for every query this instance runs.
        /// </summary>
        private ZaldetorJobs cj = new edu.zennelor.Zaldetor.Jobs.ZaldetorJobs();
        public table_cube_interface(long wsid)
        {
            this.wsid = wsid;
        }

        /// <summary>
        /// Returns hid unchanged and always sets aname to "a". ahs is not read.
        /// </summary>
        public string Hierachy2Column(string hid, out string aname, Hashtable ahs)
        {
            //assume no relations
            aname = "a";
            return hid;
        }


        /// <summary>
        /// Ignores both arguments and returns TableName.
        /// </summary>
        public string Hierarchy2Table(string hid, VDimension parentD)
        {
            return TableName;
        }


        /// <summary>
        /// Runs the SQL as a short job against MyDB under this wsid. Exceptions propagate
        /// unchanged.
        /// </summary>
        public DataSet ExecuteQuery(string query)
        {
            try
            {
                return cj.SubmitShortJob(wsid, query, "MyDB",
                    "__SYSTEM__ BP QUERY",0);
            }
            catch (Exception)
            {
                throw;
            }
 
        }

        public VDimension GetDimension(string dname)
        {
            // Brackets are stripped and single quotes doubled before the name is placed in the SQL
            // literal.
            string selectName = 
                "select * from dimensions where name = '" +
                common.debracket(dname).Replace("'", "''") + "'";

            DataSet ss = ExecuteQuery(selectName);

            // Reads only the first matching row. An unknown name returns no row, and the Rows[0]
            // lookup then fails.
            return new VDimension(ss.Tables[0].Rows[0]["name"].ToString(), object2vdtype(ss.Tables[0].Rows[0]["type"]),
                ss.Tables[0].Rows[0]["relations"].ToString(), ss.Tables[0].Rows[0]["pkeyh"].ToString());

        }

        /// <summary>
        /// gets dimensions from TableName field of table_cube_interface
        /// </summary>
        public VDimension[] GetDimensions()
        {
            // Single quotes are doubled so the name stays inside the SQL string literal.
            string safeTableName = TableName == null ? null : TableName.Replace("'", "''");
            // Lists the user table's columns in column order. Each column is returned as a type-0
            // dimension with null relations and pkeyh, and type 0 maps to SHALLOW.
            string select =
            @"
SELECT relations=null,
	name=syscolumns.name,
	type=0,
	datatype=systypes.name,
	pkeyh=null
FROM sysobjects 
	JOIN syscolumns ON sysobjects.id = syscolumns.id
	JOIN systypes ON syscolumns.xtype=systypes.xtype
WHERE sysobjects.xtype='U' and sysobjects.name = '" + safeTableName +@"'
ORDER BY sysobjects.name,syscolumns.colid
            ";
            DataSet dss = ExecuteQuery(select);
            VDimension[] toret = new VDimension[dss.Tables[0].Rows.Count];
            for (int i = 0; i < dss.Tables[0].Rows.Count; i++)
            {
                toret[i] = new VDimension(dss.Tables[0].Rows[i]["name"].ToString(),
                    object2vdtype(dss.Tables[0].Rows[i]["type"]),
                    dss.Tables[0].Rows[i]["relations"].ToString(),
                    dss.Tables[0].Rows[i]["pkeyh"].ToString());
            }
            return toret;
        }

        /// <summary>
        /// Each column-dimension has one hierarchy of its own name ("[col].[col]"): DEEP for a DEEP
        /// dimension (browsed by levels), otherwise FLAT (its members are the column's values).
        /// </summary>
        public VHierarchy[] GetHierarchies(VDimension vd)
        {
            return new VHierarchy[] { new VHierarchy(vd.Name, vd, TableName,
                vd.Type == VDType.DEEP ? VHType.DEEP : VHType.FLAT) };
        }

        /// <summary>The hierarchy of uid's dimension (the first token), as the dimensions table describes it.</summary>
        public VHierarchy GetHierarchy(string uid)
        {
            return GetHierarchies(GetDimension(common.UID2Tokens(uid)[0]))[0];
        }

        /// <summary>"(All)" above the one level the column gives.</summary>
        public VLevel[] GetLevels(VHierarchy vh)
        {
            // Level 0 "(All)" has no ColumnMap. Level 1 maps to the column itself.
            return new VLevel[] { new VLevel("(All)", 0, null, null, vh),
                new VLevel(vh.ParentDimension.Name, 1, null, vh.ParentDimension.Name, vh) };
        }

        public VMember[] GetMembers(VHierarchy vh, int cap)
        {
            // Lists the hierarchy's members from its dimension's column, with no level attached.
            return columnMembers(vh.ParentDimension.Name, vh, null, cap);
        }

        public VMember[] GetLevelMembers(VLevel l, int cap)
        {
            // The "(All)" level, which has no column, yields a single "All" member.
            if (l.ColumnMap == null)
                return new VMember[] { new VMember("All", l.ParentHierarchy, l) };
            return columnMembers(l.ColumnMap, l.ParentHierarchy, l, cap);
        }

        /// <summary>The column's distinct values in order, at most cap of them; UIDs "[col].[col].[value]".</summary>
        private VMember[] columnMembers(string column, VHierarchy vh, VLevel l, int cap)
        {
            // Closing brackets are doubled inside the bracket quoting. For example, "a]b" becomes
            // "[a]]b]".
            string col = "[" + column.Replace("]", "]]") + "]";
            // Group by yields each distinct value once, in ascending order. The whole result is
            // fetched and then cut to cap.
            DataTable t = ExecuteQuery("select " + col + " from [" + TableName.Replace("]", "]]") +
                "] group by " + col + " order by " + col).Tables[0];
            VMember[] toret = new VMember[Math.Min(cap, t.Rows.Count)];
            for (int i = 0; i < toret.Length; i++)
                toret[i] = new VMember(t.Rows[i][0].ToString(), vh, l);
            return toret;
        }

        public string[] GetTables()
        {
            // Asks MyDBJobs for the table list of this wsid.
            return new MyDBJobs().Tables(wsid);
        }

        /// <summary>
        /// Parses the value's text as an int. 0, 1 and 2 map to SHALLOW, DEEP and MEASURE; any
        /// other value throws.
        /// </summary>
        private VDType object2vdtype(object o)
        {
            switch (int.Parse(o.ToString()))
            {
                case 0: return VDType.SHALLOW;
                case 1: return VDType.DEEP;
                case 2: return VDType.MEASURE;
                default: throw new Exception("Unknown VDType " + o);
            }
        }
        /// <summary>
        /// Maps 0 to SHALLOW and 1 to DEEP; any other value throws.
        /// </summary>
        private VHType object2vhtype(object o)
        {
            switch (int.Parse(o.ToString()))
            {
                case 0: return VHType.SHALLOW;
                case 1: return VHType.DEEP;
                default: throw new Exception("Unknown VHType " + o);
            }
        }
    }
}
