using System;
using System.Data;
using edu.zennelor.Zaldetor.Util;

namespace edu.zennelor.Zaldetor.Jobs
{
    /// <summary>
    /// Ends jobs that cannot complete.
    /// </summary>
    public class ToughJobs
    {
        public const string FailJobStatement =
            "update jobs set status = 4, message = @Message, timeend = getdate() " +
            "where jobid = @JobID and webservicesid = @WebServicesID";

        /// <summary>
        /// Marks the job failed (status 4) with the message and end time, and rolls back the
        /// table it was to create. The first argument is not used (callers pass 0).
        /// </summary>
        public static void FailJob(int a, long wsid, long jobid, string message, string createdTable)
        {
            SqlFactory.nonselect_param(FailJobStatement,
                new string[] { "@Message", "@JobID", "@WebServicesID" },
                new SqlDbType[] { SqlDbType.VarChar, SqlDbType.BigInt, SqlDbType.BigInt },
                new int[] { 8000, 8, 8 },
                new object[] { message, jobid, wsid });
            new TableJobs().RollBackTable(wsid, jobid, createdTable);
        }
    }
}
