/*
 * Gathers from a SelectionSets the pieces a SQL query needs: the referenced hierarchies, the alias
 * each maps to, the distinct FROM tables and the filter conditions. The constructor builds the
 * hierarchy map first. From it come the measure list, the alias map and the distinct table list,
 * and then a query factory is picked by plot type. Select and group-by text come from that factory
 * using the same alias map, so their aliases agree with the FROM list. Conditions exist only after
 * CreateConditions has run; until then GetConditions returns null.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using ms.aq.cview.util;

namespace ms.aq.cview.query
{
    /// <summary>
    /// Query Information Manager, creates a collection of all the "pieces" of information
    /// needed to create a SQL Query from nonSQL sources (namely the SelectionSets object).
    /// </summary>
    public class QueryInfoManager
    {
        /// <summary>
        /// All hierarchies keyed by UID, with VHierarchy values; used to find parent dimensions and
        /// to resolve columns.
        /// </summary>
        private Hashtable ahs;
        /// <summary>
        /// Built from the selection sets. Each key is a hierarchy key and each value is an
        /// ArrayList of token UIDs, which CreateConditions reads.
        /// </summary>
        private Hashtable hmap;
        private Hashtable ftmap;
        private Hashtable allD;
        private StringCollection conditions;
        private StringCollection measureList;
        private static StringCollection EMPTY=new StringCollection();
        private ArrayList distinctTables;
        private SelectionSets sSets;
        private P1QueryFactory qf;
        private table_cube_interface tci;
        public string table;

        /// <summary>
        /// Only the "p1" plot type is accepted; any other type throws after all the maps have been
        /// built.
        /// </summary>
        public QueryInfoManager(ref Hashtable allhierarchies, ref Hashtable _allDimensions,
             ref SelectionSets ss, string table,table_cube_interface tci)
        {
            this.tci=tci;
            sSets=ss;
            hmap=TokenCollectionManager.CreateHierarchyMap(ref sSets);
            this.ahs=allhierarchies;
            this.allD=_allDimensions;
            this.table=table;

            // These three depend on hmap and on the table field, so they must follow the
            // assignments above. distinctTables also reads ftmap, so it must come after it.
            this.measureList=GetReferencedMeasures(hmap);
            this.ftmap=CreateHierarchy2TableMap(hmap);
            this.distinctTables=GetDistinctTables(ftmap);

            switch(ss.PlotType)
            {
                case "p1":
                    qf=new P1QueryFactory(tci);
                    break;
                default:
                    throw new Exception("unknown plot type");
            }
        }

        public StringCollection GetDimensions()
        {
            StringCollection sc=new StringCollection();
            // Collects the parent dimension UID of each referenced hierarchy once, keeping the
            // first occurrence in hmap key order.
            foreach(object o in hmap.Keys)
            {
                string hierarchyUID=TokenCollectionManager.GetHierarchyUID(o.ToString());
                VDimension vd=((VHierarchy)ahs[hierarchyUID]).ParentDimension;
                if(!(sc.Contains(vd.UID)))
                    sc.Add(vd.UID);
            }
            return sc;
        }

        public Hashtable GetHierarchy2TableMap()
        {
            return ftmap;
        }

        public ArrayList GetDistinctTables()
        {
            return distinctTables;
        }

        public ms.aq.cview.query.SelectionSets GetSelectionSets()
        {
            return sSets;
        }

        public StringCollection GetConditions()
        {
            return conditions;
        }

        public StringCollection GetSelections(object extended)
        {
            return qf.GetSelections(sSets,ftmap,ahs,extended);
        }

        public string GetGroupBy()
        {
            return qf.GetGroupBy(sSets, ftmap, ahs);
        }

        /// <summary>
        /// Every key maps to the single configured table. The first key creates one FromTable with
        /// alias "a", and each later key finds it and shares the same object. With three keys, all
        /// three point to that one FromTable. An empty hmap gives an empty map.
        /// </summary>
        private Hashtable CreateHierarchy2TableMap(Hashtable hmap)
        {
            Hashtable h=new Hashtable();
            char tcount='a';
            foreach(object o in hmap.Keys)
            {
                bool found=false;
                foreach(object p in h.Values)
                {
                    FromTable ft=(FromTable)p;
                    if(ft.Table==table)
                    {
                        found=true;
                        h.Add(o,ft);
                        break;
                    }
                }
                if(!(found))
                {
                    FromTable ft=new FromTable();
                    ft.Alias=(tcount++).ToString();
                    ft.Table=table;
                    h.Add(o,ft);
                }
            }
            return h;
        }

        /// <summary>
        /// One uppercased string per hmap key; duplicates are possible only if keys differ just in
        /// case.
        /// </summary>
        private StringCollection GetReferencedMeasures(Hashtable hmap)
        {
            StringCollection sc=new StringCollection();
            foreach(object o in hmap.Keys)
            {
                sc.Add(o.ToString().ToUpper());
            }
            return sc;
        }

        /// <summary>
        /// Contains uses Equals, which is reference equality for FromTable. Keys that share one
        /// FromTable therefore collapse into a single entry.
        /// </summary>
        private ArrayList GetDistinctTables(Hashtable ftmap)
        {
            ArrayList al=new ArrayList();
            foreach(object o in ftmap.Values)
            {
                if(!(al.Contains(o)))
                    al.Add(o);
            }
            return al;
        }

        private ArrayList GetMeasuresTables(Hashtable ftmap)
        {
            ArrayList al=new ArrayList();
            foreach(object o in ftmap.Keys)
            {
                // The ftmap keys are used directly as ahs keys. A MEASURE parent dimension puts
                // the key's table in this list; the companion method below takes all other types.
                VHierarchy vh=(VHierarchy)ahs[o];
                if(vh.ParentDimension.Type==VDType.MEASURE && !(al.Contains(ftmap[o])))
                    al.Add(ftmap[o]);
            }
            return al;
        }

        private ArrayList GetNonMeasuresTables(Hashtable ftmap)
        {
            ArrayList al=new ArrayList();
            foreach(object o in ftmap.Keys)
            {
                VHierarchy vh=(VHierarchy)ahs[o];
                if(vh.ParentDimension.Type!=VDType.MEASURE && !(al.Contains(ftmap[o])))
                    al.Add(ftmap[o]);
            }
            return al;
        }

        /// <summary>
        /// A colon anywhere in the string marks the value as a range.
        /// </summary>
        private bool isRange(string s)
        {
            return s.IndexOf(":")>-1;
        }

        /// <summary>
        /// Returns the third UID token without brackets: "[D].[H].[V]" gives "V".
        /// </summary>
        private string uid2value(string uid)
        {
            StringCollection sc=common.UID2Tokens(uid);
            return common.debracket(sc[2]);
        }

        private bool CollectionListContains(ArrayList collectionlist, string token) {
            foreach (StringCollection sc in collectionlist)
            {
                foreach (string s in sc)
                {
                    if (s == token) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces the conditions field with one group per hmap key. Each group ORs equality tests
        /// for those of the key's tokens that appear in the constraint collections.
        /// </summary>
        public StringCollection CreateConditions(SelectionSets sSets, Hashtable ahs,
            Hashtable hmap, Hashtable ftmap, ArrayList constraints)
        {
            conditions = new StringCollection();
            foreach(object o in hmap.Keys)
            {
                ArrayList tokens = (ArrayList) hmap[o];
                string cond = "";
                foreach (object p in tokens)
                {
                    string token=p.ToString();
                    // Tokens found in no constraint collection are skipped. If none remain for a
                    // key, that key adds no condition.
                    if (!this.CollectionListContains(constraints, token))
                        continue;
                    VHierarchy vh = (VHierarchy)ahs[TokenCollectionManager.GetHierarchyUID(token)];
                    // Example: the token "[D].[H].[V]" gives val "V" and endhuid "[D].[H]". It
                    // appends "\t\t(a.c = 'V') OR\n", where c comes from Hierachy2Column and the
                    // value is quoted by sqlifyValue.
                    StringCollection sc=common.UID2Tokens(token);
                    string val=common.debracket(sc[2]);
                    string endhuid=sc[0]+"."+sc[1];
                    FromTable ft=(FromTable)ftmap[endhuid];
                    string colName;
                    string col=tci.Hierachy2Column(endhuid,out colName,ahs);
                    cond+="\t\t("+ft.Alias+"."+col+" = "+
                        common.sqlifyValue(val)+")"+" OR\n";
                }
                if(cond!="")
                {
                    // Drops the trailing " OR\n" (4 characters), so the group ends on its last
                    // test. The group is then wrapped in newlines and a tab.
                    cond=cond.Substring(0,cond.Length-4);
                    cond="\n"+cond+"\n\t";
                    conditions.Add(cond);
                }
            }
            return conditions;
        }
    }
}
