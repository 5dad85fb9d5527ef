using System;
using System.Data;
using edu.zennelor.Zaldetor.Util;

namespace edu.zennelor.Zaldetor.Jobs
{
	/// <summary>
	/// Administrative steps on jobs.
	/// </summary>
	public class ZaldetorJobsAdmin
	{
		private const string EndJobStatement =
			"update jobs set status = @Status, message = @Message, timeend = getdate() " +
			"where jobid = @JobID and webservicesid = @WebServicesID";

		/// <summary>
		/// Marks the job cancelled (status 3).
		/// </summary>
		public void CompleteCancel(long wsid, long jobid, string message, string createdTable)
		{
			EndJob(3, wsid, jobid, message, createdTable);
		}

		/// <summary>
		/// Gives the job its final status with the message and end time, and rolls back the
		/// table it was to create.
		/// </summary>
		internal static void EndJob(int status, long wsid, long jobid, string message, string createdTable)
		{
			SqlFactory.nonselect_param(EndJobStatement,
				new string[] { "@Status", "@Message", "@JobID", "@WebServicesID" },
				new SqlDbType[] { SqlDbType.Int, SqlDbType.VarChar, SqlDbType.BigInt, SqlDbType.BigInt },
				new int[] { 0, 8000, 8, 8 },
				new object[] { status, message, jobid, wsid });
			new TableJobs().RollBackTable(wsid, jobid, createdTable);
		}
	}
}
