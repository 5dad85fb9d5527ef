using System;

namespace edu.zennelor.Zaldetor.Jobs
{
	/// <summary>
	/// Ends jobs that cannot complete.
	/// </summary>
	public class ToughJobs
	{
		/// <summary>
		/// Marks the job failed (status 4) with the message and end time, and rolls back the
		/// table it was to create. The first argument is not used (callers pass 0).
		/// </summary>
		public static void FailJob(int a, long wsid, long jobid, string message, string createdTable)
		{
			ZaldetorJobsAdmin.EndJob(4, wsid, jobid, message, createdTable);
		}
	}
}
