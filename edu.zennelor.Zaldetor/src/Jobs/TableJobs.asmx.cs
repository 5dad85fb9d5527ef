/*
 * Web service over the jobs and group tables and each user's MyDB. It lists output types and
 * group, published, pending and failed tables, reads index lists and imports CSV files. It also
 * queues file-output jobs, unpublishes tables and sets or clears a job's Created_Table. Most
 * methods send a query through SqlFactory, and DataConverter turns the DataSet into Table[]; the
 * Get…List wrappers then reduce that to names with Table2List. String-built queries pass user text
 * through QuoteLiteral. Parameterized queries use the static name, type and size arrays, which
 * must stay in step index by index.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Services;
using System.Web.Security;
using System.Collections;
using System.Collections.Specialized;  

using System.IO;
using edu.zennelor.Zaldetor.Users;
using edu.zennelor.Zaldetor.Util;
using net.taltaza.data;

namespace edu.zennelor.Zaldetor.Jobs
{	
    [WebService(Namespace="Jobs.Zaldetor.zennelor.edu",
				  Description="This is an <b>XML Web Services</b> interface to the <b>MYDB table extraction</b> (ZALDETOR).<br>"+
    				" It provides access to MyDb data and returns the result in different formats.<br>"+
					" Send comments and suggestions to <b>Alex Sample</b> -- asample[at]zaldetor.example")]
    public class TableJobs : System.Web.Services.WebService
    {

		/// <summary>
		/// For this wsid, finds each created table that has an unfinished job (timeend null) and
		/// takes its latest start time. A table is returned when the job starting at that time has
		/// status 1.
		/// </summary>
		public const string PendingTablesQry = 
        @"
select j.created_Table as tablename from jobs j, (
	select Created_Table as TableName, max(timestart) as timestart from jobs 
	where webservicesid = @WSID 
	and Created_Table is not null
	and Created_Table <> ''
    and timeend is null
	group by created_table
) b
where j.timestart = b.timestart
and status = 1
and Created_Table is not null
and Created_Table <> ''";

		/// <summary>
		/// Takes the highest jobid per created table for this wsid and keeps the table only if that
		/// latest job has status 4. An older failure followed by a newer job does not count.
		/// </summary>
		public const string failedTablesQry =
		@"
select j.created_table as tablename, j.status
from jobs j
where j.jobid in (
    select max(jobid) as jobid from jobs
    where webservicesid = @WSID
      and Created_Table is not null
      and Created_Table <> ''
    group by created_table
)
and j.status = 4";

		/// <summary>
		/// One batch with two statements: it removes the table's group publication row, then clears
		/// created_table on the matching jobs. After that the table drops out of the pending and
		/// failed queries, which need a non-empty Created_Table.
		/// </summary>
		public const string attemptDepublishQry =
        @"
delete from grouptables
where webservicesid = @WSID
and tableName = @TNAME

update jobs
set created_table = null
where webservicesid = @WSID
and created_table = @TNAME
";

        public static string[] tParams = new string[] { "@WSID" };
        public static SqlDbType[] tTypes = new SqlDbType[1];
        public static int[] tSizes = new int[] { 64 };
        
		public static string[] adparamNames = new string[] { "@WSID", "@TNAME" };
		public static SqlDbType[] adparamTypes = new SqlDbType[] { SqlDbType.BigInt, SqlDbType.VarChar};
		public static int[] adSizes = new int[] { 64,100 };

		public static string Revision
		{
			get { return "$Name $ $Revision: 136828 $"; }
		}
		
    	#region public methods
		
		#region ListXXX
		/// <summary> Get the returns types and descriptions
		/// </summary>
		/// <returns></returns>
		[WebMethod(Description = "Return list of available Output Types & descriotios 2xn array")]
		public DataSet ListQuickOutputTypes() 
		{
			JobUsers rq = new JobUsers();
			// Quick lists rows with visible >= 5, while ListLongOutputTypes needs >= 10, so the
			// long list is a subset of the quick one.
			return SqlFactory.select(rq,"select Outputtype,Description from Output where visible >= " + 5);
		}
		
		public DataSet ListLongOutputTypes() 
		{
			JobUsers rq = new JobUsers();
			return SqlFactory.select(rq,"select Outputtype,Description from Output where visible >= " + 10);
		}
		

		/// <summary>  Gets the avaialable tables in a  group
		/// </summary>
		/// <returns>array of  table names</returns>
		[WebMethod(Description = "Return list of group visible tables")]
		public Table[] ListGroupTables(long wsid) 
		{
			JobGroups tq = new JobGroups();
			tq.SetValue("@WebServicesID",wsid);
			
			return DataConverter.dataSet2Table(SqlFactory.select(tq,JobGroups.ListGroupTablesStatement));
			
		}
		
		/// <summary>  Gets the avaialable tables in a  group
		/// </summary>
		/// <returns>array of  table names</returns>
		public Table[] GetTablesByGroup(long wsid, long gid) 
		{
			// The first branch returns tables of group gid that wsid belongs to with membership
			// status 2. The second branch has "g.gid = -1", so it adds rows only when gid is -1,
			// and then returns that group's tables whatever the membership.
			string qry = @"
select gt.tablename,u.mydbname,u.userid,u.webservicesid,g.name as groupname
from grouptables gt, groupmembers gm,users u,groups g
where gm.webservicesid = " + wsid + @"
and gm.status = 2 
and gm.gid = gt.gid 
and g.gid = gt.gid
  and gt.webservicesid = u.webservicesid --get lender user info
  and g.gid = " + gid + @"
union
select gt.tablename, u.mydbname, u.userid, u.webservicesid, g.name as groupname
from grouptables gt, users u,groups g
where 
g.gid = " + gid + @"
and g.gid = gt.gid
and gt.webservicesid = u.webservicesid --get lender user info
and g.gid = -1
";
			return DataConverter.dataSet2Table(SqlFactory.select(qry));			
			
		}
		public ArrayList GetGroupTablesList(long wsid) 
		{
			// Copies the "group.user.table" names from GetGroupTables into an ArrayList.
			return new ArrayList(GetGroupTables(wsid));			
		}

		/// <summary>  Gets the avaialable tables in a  group
		/// </summary>
		/// <returns>array of  table names</returns>
		public string[] GetGroupTables(long wsid) 
		{
			Table[] tables = ListGroupTables(wsid);
			
			string[] tnames = new string[tables.Length];
			for (int i = 0; i < tnames.Length; i ++)
			{
				// Trims only the user id and the table name. For example, GroupName "g1", UserID "
				// u7 " and Name "t1 " give "g1.u7.t1", the three-part form PurgeTable splits.
				tnames[i] = tables[i].GroupName + "."+tables[i].UserID.Trim() + "." + tables[i].Name.Trim();
			}
			return tnames;
		}
		
		/// <summary> Get a list of indices on a mydb table
		/// 
		/// </summary>
		/// <param name="wsid"></param> the users MyDBs id number
		/// <param name="TName"></param> table name
		/// <returns>the index name  and columns</returns>
		public StringDictionary ListIndices(long wsid, string tableName) 
		{
			StringDictionary slist = new StringDictionary();
			// Quote doubling keeps the name inside the literal: o'x becomes 'o''x'.
			string q = "sp_helpindex '" + QuoteLiteral(tableName) + "'";
			ZaldetorJobs cj = new ZaldetorJobs();
			DataSet result = cj.SubmitShortJob(wsid, q, "MYDB","__SYSTEM__ listing indices", 0);
			foreach (DataRow r in result.Tables[0].Rows)
			{
				try 
				{
					// StringDictionary.Add throws ArgumentException on a key it already holds.
					// Because the key is the index's column list, the first index listed for a
					// column set wins.
					slist.Add(r["index_keys"].ToString().ToUpper(),r["index_name"].ToString());
				}
				catch (ArgumentException ae) {} // ignore ... but should not happen as id/ detuple sanitized
				// so we just take the first index of a type
			}

			return slist;
		}
		
		/// <summary>  Lists the  published tables  ( ie in the group/lender MYDB )
		/// </summary>
		/// <param name="wsid"></param> user WebServicesId
		/// <returns></returns>
		public Table[] ListPublishedTables(long wsid)
		{
			// Read-uncommitted lets the listing avoid waiting on writers' locks, at the price of
			// possibly seeing uncommitted rows.
			string qry = "SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED\nselect tableName from groupTables where webservicesid = " + wsid;
			DataSet tabs = SqlFactory.select(qry);
			return DataConverter.dataSet2Table(tabs);
		}
		public ArrayList GetPublishedTablesList(long wsid)
		{
			Table[] tables = ListPublishedTables(wsid);			
			return Table2List(tables);
		}
		

		/// <summary>  Lists the pending tables ( ie no longer in job table ) - shouldn't 
		/// ...   all be loaded at this point ..
		/// </summary>
		/// <param name="wsid"></param>
		/// <returns></returns>
		public Table[] ListPendingTables(long wsid)
		{
			// The only value, wsid, is bound to @WSID using tParams, tTypes and tSizes.
			DataSet tabs = SqlFactory.select_param(PendingTablesQry,tParams,tTypes,tSizes,new object[]{wsid});
			return DataConverter.dataSet2Table(tabs);
		}
		public ArrayList GetPendingTablesList(long wsid)
		{
			Table[] tables = ListPendingTables(wsid);			
			return Table2List(tables);
		}

		/// <summary>  Lists the failed tables  (ie no longer in job table)
		/// </summary>
		/// <param name="wsid"></param>
		/// <returns></returns>
		public Table[] ListFailedTables(long wsid)
		{
			DataSet tabs = SqlFactory.select_param(failedTablesQry,tParams,tTypes,tSizes,new object[]{wsid});
			return DataConverter.dataSet2Table(tabs);
		}
		public ArrayList GetFailedTablesList(long wsid)
		{
			Table[] tables = ListFailedTables(wsid);			
			return Table2List(tables);
		}

		#endregion
		

		#region StoreTable
		/// <summary> Load the table with given path on the given server
		/// </summary>
		/// <param name="wsid">wsid user identifier</param>
		/// <param name="tableName"> name of the table</param>
		/// <param name="localFilePath"> full path file is local to the WS machine</param>
        public void ImportTable(long wsid, string tableName, string localFilePath)
		{
			// The path is opened on the machine running this service, and the reader is disposed
			// once the upload ends or throws.
			using (StreamReader read = new StreamReader(localFilePath))
			{
				// An existing MyDB table of that name is appended to, else the CSV's columns make a new one.
				bool exists = Array.IndexOf(new MyDBJobs().Tables(wsid), tableName) > -1;
				using (CSVDataReader csv = new CSVDataReader(read))
				{
					csv.UploadTo(new ZaldetorUsers().MyDBServerObject(wsid).CString, tableName, exists);
				}
			}
		}
		#endregion

		#region XXXOutput
		/// <summary> Checks query syntax and creates an output file. push this job to the queue - NM is Target
		/// </summary>
		/// <param name="tableName">source table</param>
		/// <param name="qry">String comprising a valid SQL select</param>
		/// <param name="outputType"> Comma seporated output filetypes: {FITS,CSV,VOTABLE,XML}</param>
		/// <param name="args"> any extra arguments for the output, e.g. header information requests</param>
		/// <returns>job number or throws error if syntax incorrect</returns>
		[WebMethod(Description =   "Request  file to be put in download area</b><br><b>Input:</b> TableName (string)"+
			"<br><b>Input:</b> qry (string) - always select * from tablename"+
			"<br><b>Input:</b> outputType (string) - get list from listOutputTypes"+
			"<br><b>Output:</b> JobId (long)"+
			"<br><b>Target:</b> currently, target must always be mydb")]
		public long QueryFileOutput (long wsid, string qry, string outputType, string target, string args,
													string taskName )
		{
			
			if (target == null)
			{
				throw new Exception ("You must specify a target.");
			}
			
			// Upper-casing comes first, so the MYDB check ignores case. It also only looks for the
			// substring: "mydb_2" passes as "MYDB_2".
			target = target.ToUpper();
			
			if (target.IndexOf("MYDB") == -1)
			{
				throw new Exception("Target must be a MyDB.");
			}
			
			// Any string of two or more characters is accepted here; the individual output types
			// are not checked.
			if (outputType == null || outputType.Length < 2)
				{
				throw new Exception("You must specify an outputType.");
			}
			
			ZaldetorJobs cj = new ZaldetorJobs();
			// Returns the job id that SubmitNonQueryJob assigns to the queued job.
			return cj.SubmitNonQueryJob(wsid, qry,target, 
											taskName,
											500, 
											0, 
											outputType, args);
			
		}
		
		/// <summary> Checks query syntax and creates an output file.
		/// </summary>
		/// <param name="tableName">source table</param>
		/// <param name="qry">String comprising a valid SQL select</param>
		/// <param name="outputType"> Comma seporated output filetypes: {FITS,CSV,VOTABLE,XML}</param>
		/// <param name="args"> any extra arguments for the output, e.g. header information requests</param>
		/// <returns>job number or throws error if syntax incorrect</returns>
		public long RequestFileOutput (long wsid, string tableName, string outputType, 
										string target, string args) 
		
		{
			// Builds the default query over the whole table, e.g. "t1" gives "select * from t1",
			// and passes it to the overload below.
			return RequestFileOutput(wsid, tableName, outputType, target, args, "select * from "+tableName);
		}


		public long RequestFileOutput (long wsid, string tableName, string outputType, 
										string target, string args, string qry) 
		
			{
			// tableName is passed in QueryFileOutput's taskName position.
			return QueryFileOutput(wsid, qry, outputType, target, args, tableName);
		}
		#endregion
		
        #region Delete
		/// <summary> Depublish and delete this table
		/// </summary>
		/// <param name="wsid"></param>
		/// <param name="tableName"></param>
		public void PurgeTable(long wsid, string tableName)
		{
			// A three-part name is read as group.userid.table, the form GetGroupTables builds. The
			// user comes from the middle part, and that user's WebServicesID and the last part are
			// bound, not the caller's wsid. Any other name is bound whole, with the caller's wsid.
			string [] tparts = tableName.Split('.');
			if (tparts.Length == 3)
			{
                User u = new ZaldetorUsers().FindUser(ID.SERVICE_ID, " userid = '" + QuoteLiteral(tparts[1]) + "'")[0];			
				SqlFactory.nonselect_param(attemptDepublishQry,adparamNames,adparamTypes,adSizes,new object[]{u.WebServicesID,tparts[2]});
			}
			else // just mydb.tablename as this is the one passed to webservicesID by Casjobs
			{
				SqlFactory.select_param(attemptDepublishQry,adparamNames,adparamTypes,adSizes,new object[]{wsid,tableName});
			}
			// delete any notes that might be around 
			ZaldetorNotes cn = new ZaldetorNotes();
			// Notes are purged under the full tableName as passed, even when a three-part name was
			// split above.
			cn.PurgeObjNotes(wsid, "Mydb", tableName,ZaldetorDBObjType.TABLE);		
		}
		#endregion
		#region Assign                          
		/// <summary> For each passed element in a list pre-assign the table to the indicated jobID
		/// </summary>
		/// <param name="wsid">users Web services</param>
		/// <param name="tableName">tableName should not include any part of the db name</param>
		/// <returns></returns>
		public   void AssignTable(long wsid, long jobid, string tableName) 
		{
			// mark it as pending in  mydb
			SqlFactory.select("update jobs set Created_Table = '" + QuoteLiteral(tableName)+"' where jobid = " + jobid);
		}
		
		public void PreAssignTable( long wsid, long jobid, string tableName) 
		{
			// Only delegates to AssignTable, so both record the table name on the job in the same
			// way.
			AssignTable(wsid, jobid, tableName);
		}
		
		// if a job fails, rollback the table
		public void RollBackTable( long wsid, long jobid, string tableName) 
		{
			// Clearing Created_Table takes the job's table out of the pending and failed listings,
			// which skip null names.
			SqlFactory.select("update jobs set Created_Table = null where jobid = " + jobid);
		}
		#endregion


		#region other web methods
		/// <summary> switch this off ... only for Data publishers ...
		/// </summary>
		/// <param name="wsid"></param>
		/// <returns></returns>
		[WebMethod(Description = "List tables in a users mydb")]
		public string[] MyDBTables(long wsid) 
		{
			MyDBJobs mj = new MyDBJobs();
			// Returns the table names reported for the MYDB context of this wsid.
			return mj.Tables(wsid, "MYDB");
		}
		/// <summary> Get a view of a table in various formats
		/// </summary>
		/// <param name="wsid">user id</param>
		/// <param name="tableName">name of table </param>
		/// <param name="format">format to return</param>
		/// <returns></returns>
		/// 
		[WebMethod(Description = "as dataset,csv,votable,fits?<br><b>Input:</b> WebServicesId to locat MyDB (long)")]
        public string QuickFileOutput(long wsid, string tableName, string format)
		{
			throw new Exception("disabled");
		}
		#endregion
		#endregion
		#region private
		private ArrayList Table2List(Table[] tables)
		{
			// Keeps only each table's Name. An empty array gives an empty list.
			string[] rslt = new string[tables.Length];
			for (int i = 0; i < rslt.Length; i ++)
			{
				rslt[i] = tables[i].Name;
			}			
			ArrayList tablelist = new ArrayList();
			tablelist.AddRange (rslt);
			return tablelist;
		}

		private static string QuoteLiteral(string value)
		{
			// Null passes through as null; otherwise each single quote is doubled, e.g. a'b
			// becomes a''b.
			return value == null ? null : value.Replace("'", "''");
		}
		
		#endregion
    }
}
