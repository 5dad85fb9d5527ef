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
        public const string CompleteCancelStatement =
            "update jobs set status = 3, message = @Message, timeend = getdate() " +
            "where jobid = @JobID and webservicesid = @WebServicesID";

        public ZaldetorJobsAdmin()
        {
        }

        /// <summary>
        /// Marks the job cancelled (status 3) with the message and end time, and rolls back the
        /// table it was to create.
        /// </summary>
        public void CompleteCancel(long wsid, long jobid, string message, string createdTable)
        {
            SqlFactory.nonselect_param(CompleteCancelStatement,
                new string[] { "@Message", "@JobID", "@WebServicesID" },
                new SqlDbType[] { SqlDbType.VarChar, SqlDbType.BigInt, SqlDbType.BigInt },
                new int[] { 8000, 8, 8 },
                new object[] { message, jobid, wsid });
            new TableJobs().RollBackTable(wsid, jobid, createdTable);
        }
    }
}
