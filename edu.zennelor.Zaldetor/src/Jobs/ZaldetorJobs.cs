using System;
using System.Data;
using System.Data.SqlClient;

using edu.zennelor.Zaldetor.Servers;
using edu.zennelor.Zaldetor.Users;
using edu.zennelor.Zaldetor.Util;

namespace edu.zennelor.Zaldetor.Jobs
{
	/// <summary>
	/// Query jobs: quick ones run at once, others are queued in the jobs table for the jobs service.
	/// Status: 0 ready, 1 started, 2 cancelling, 3 cancelled, 4 failed, 5 finished.
	/// </summary>
	public class ZaldetorJobs
	{
		private const string InsertJobStatement =
			"\r\ninsert into jobs (webservicesid,target,estimate,status,query,modifiedquery,taskname,hostip,created_table," +
			"outputtype,params,sendemail,autocomplete,visibility,rows,timesubmit,vtimesubmit,timestart)" +
			"\r\nvalues (@WSID,@TARGET,@ESTIMATE,@STATUS,@QUERY,@MQUERY,@TASKNAME,@HOSTIP,@CTABLE," +
			"@OUTPUTTYPE,@PARAMS,@SENDEMAIL,0,0,0,getdate(),getdate(),@TIMESTART)" +
			"\r\nselect scope_identity()";

		public const string StartJobStatement =
			"update jobs set status = 1, timestart = getdate() where jobid = @JOBID";

		private const string FinishJobStatement =
			"update jobs set status = 5, rows = @ROWS, created_table = @CTABLE, timeend = getdate() where jobid = @JOBID";

		private static string[] insertNames = new string[] { "@WSID", "@TARGET", "@ESTIMATE", "@STATUS", "@QUERY", "@MQUERY", "@TASKNAME",
			"@HOSTIP", "@CTABLE", "@OUTPUTTYPE", "@PARAMS", "@SENDEMAIL", "@TIMESTART" };
		private static SqlDbType[] insertTypes = new SqlDbType[] { SqlDbType.BigInt, SqlDbType.VarChar, SqlDbType.Int, SqlDbType.Int,
			SqlDbType.NVarChar, SqlDbType.NVarChar, SqlDbType.VarChar, SqlDbType.VarChar, SqlDbType.VarChar, SqlDbType.VarChar,
			SqlDbType.VarChar, SqlDbType.Int, SqlDbType.DateTime };
		private static int[] insertSizes = new int[] { 0, 100, 0, 0, -1, -1, 255, 100, 255, 50, 1000, 0, 0 };


		private ZaldetorServers servers = new ZaldetorServers();

		/// <summary>
		/// Runs the query at once, as a job recorded like a queued one, on the target's quick server
		/// (or the user's MyDB) and returns the results of its batches (INTO batches fill MyDB tables).
		/// </summary>
		public DataSet SubmitShortJob(long wsid, string qry, string context, string taskName, int estimate)
		{
			int queue;
			string mq = FilterPower.QueryToQueries(wsid, MyDBHCU(new ZaldetorUsers().MyDBServerObject(wsid)), context, estimate, qry, out queue);
			Server[] s = getVirtualHostAndMyDBServer(wsid, context, queue);
			Job job = new Job();
			job.WebServicesID = wsid;
			job.Target = context;
			job.Estimate = queue;
			job.ModifiedQuery = mq;
			job.Created_Table = CreatedTable(mq);
			job.HostIP = s[0].Name;
			job.JobID = InsertJob(wsid, qry, mq, context, taskName, queue, 1, job.HostIP, job.Created_Table, "QUERY", null, 0, DateTime.Now);

			DRStatement statement = new DRStatement(job, s[1], s[0], true, job.HostIP);
			RunJob(job, s[1], statement);
			if (statement.Error != null) { throw new ZaldetorJobsException(statement.Error.Message, statement.Error); }
			return statement.dataSet;
		}

		/// <summary>
		/// Queues a query job (status 0) on the queue closest to the estimate; returns its id.
		/// </summary>
		public long SubmitJob(long wsid, string qry, string context, string taskName, int estimate, int sendEmail)
		{
			int queue;
			string mq = FilterPower.QueryToQueries(wsid, MyDBHCU(new ZaldetorUsers().MyDBServerObject(wsid)), context, estimate, qry, out queue);
			Server s = servers.ClosestQueue(ID.SERVICE_ID, wsid, context, queue);
			return InsertJob(wsid, qry, mq, context, taskName, queue, 0, s.Name, CreatedTable(mq), "QUERY", null, sendEmail, null);
		}

		/// <summary>
		/// Queues an output job (status 0): the jobs service writes the query's result as outputType.
		/// </summary>
		public long SubmitNonQueryJob(long wsid, string qry, string target, string taskName, int estimate, int sendEmail, string outputType, string args)
		{
			int queue;
			string mq = FilterPower.QueryToQueries(wsid, MyDBHCU(new ZaldetorUsers().MyDBServerObject(wsid)), target, estimate, qry, out queue);
			Server s = servers.ClosestQueue(ID.SERVICE_ID, wsid, target, queue);
			return InsertJob(wsid, qry, mq, target, taskName, queue, 0, s.Name, null, outputType, args, sendEmail, null);
		}

		/// <summary>
		/// where is a condition on the jobs table; any id but ID.SERVICE_ID sees only its own jobs.
		/// </summary>
		public Job[] FindJob(long wsid, string where)
		{
			string qry = "select * from jobs where (" + where + ")";
			if (wsid != ID.SERVICE_ID) { qry += " and webservicesid = @WSID"; }
			return DataConverter.dataSet2Job(SqlFactory.select_param(qry, new string[] { "@WSID" }, new SqlDbType[] { SqlDbType.BigInt },
				new int[] { 0 }, new object[] { wsid }));
		}

		/// <summary>
		/// The user's jobs joined to status (j and s), newest first: setSize rows from row position,
		/// or with count their number.
		/// </summary>
		public DataSet FindJobWithStatusDataSet(long wsid, int setSize, int position, string columns, string where, bool count, int timeout)
		{
			string qry = "select " + (count ? "count(*)" : columns) + "\r\nfrom jobs j, status s\r\nwhere j.status = s.status";
			if (wsid != ID.SERVICE_ID) { qry += " and j.webservicesid = @WSID"; }
			if (where != null && where.Trim().Length > 0) { qry += " and (" + where + ")"; }
			if (!count) { qry += "\r\norder by j.jobid desc"; }
			SqlCommand com = SqlFactory.command(qry, new string[] { "@WSID" }, new SqlDbType[] { SqlDbType.BigInt }, new int[] { 0 }, new object[] { wsid });
			com.CommandTimeout = timeout;
			return count ? SqlFactory.select(com) : SqlFactory.select(com, position, setSize);
		}

		/// <summary>
		/// [0] the target's server closest to the estimate (for MyDB: the user's MyDB with that
		/// server's name and queue), [1] the user's MyDB server.
		/// </summary>
		public Server[] getVirtualHostAndMyDBServer(long wsid, string target, int estimate)
		{
			Server host = servers.ClosestQueue(ID.SERVICE_ID, wsid, target, estimate);
			if (IsMyDB(target))
			{
				Server mydbHost = new ZaldetorUsers().MyDBServerObject(wsid);
				mydbHost.Name = host.Name;
				mydbHost.Queue = host.Queue;
				host = mydbHost;
			}
			return new Server[] { host, new ZaldetorUsers().MyDBServerObject(wsid) };
		}

		/// <summary>
		/// Marks the job started, runs the statement, then marks it finished with the rows and the
		/// created table, or failed with the statement's error. A cancelled statement's job keeps
		/// the state the cancel gave it.
		/// </summary>
		public void RunJob(Job job, Server server, DRStatement statement)
		{
			SqlFactory.nonselect_param(StartJobStatement, new string[] { "@JOBID" }, new SqlDbType[] { SqlDbType.BigInt }, new int[] { 0 }, new object[] { job.JobID });
			statement.Run();
			if (statement.cancelled) { return; }
			if (statement.Error != null)
			{
				ToughJobs.FailJob(0, job.WebServicesID, job.JobID, statement.Error.Message, job.Created_Table);
				return;
			}
			SqlFactory.nonselect_param(FinishJobStatement, new string[] { "@JOBID", "@ROWS", "@CTABLE" },
				new SqlDbType[] { SqlDbType.BigInt, SqlDbType.BigInt, SqlDbType.VarChar }, new int[] { 0, 0, 255 },
				new object[] { job.JobID, statement.Rows, statement.CreatedTable != null ? statement.CreatedTable : job.Created_Table });
		}

		internal static bool IsMyDB(string target)
		{
			return target.Trim().ToUpper() == "MYDB";
		}

		/// <summary>
		/// host.catalog.schema of the user's MyDB, as FilterPower.QueryToQueries takes it.
		/// </summary>
		private static string MyDBHCU(Server mydb)
		{
			return mydb.Host + "." + mydb.Catalog + ".dbo";
		}

		private long InsertJob(long wsid, string qry, string mq, string target, string taskName, int queue, int status,
			string hostip, string created, string outputType, string args, int sendEmail, object timestart)
		{
			DataSet ds = SqlFactory.select_param(InsertJobStatement, insertNames, insertTypes, insertSizes, new object[] { wsid, target, queue,
				status, qry, mq, taskName, hostip, created, outputType, args, sendEmail, timestart });
			return Convert.ToInt64(ds.Tables[0].Rows[0][0]);
		}

		/// <summary>
		/// The table an INTO batch of the modified query creates (its last name part), or null.
		/// </summary>
		private static string CreatedTable(string mq)
		{
			string created = FilterPower.GetSelectIntoTable(mq);
			return created == null ? null : created.Substring(created.LastIndexOf('.') + 1);
		}
	}
}
