/*
 * One jobs row as plain public fields, filled by DataConverter.dataTable2Job.
 */
using System;

namespace edu.zennelor.Zaldetor.Util
{
	/// <summary>
	/// A row of the jobs table (see DataConverter.dataTable2Job).
	/// </summary>
	public class Job
	{
		public long JobID;
		public int Estimate;
		public long Rows;
		public long WebServicesID;
		public DateTime TimeSubmit;
		public DateTime TimeStart;
		/// <summary>
		/// A null timeend becomes DateTime.MinValue.
		/// </summary>
		public DateTime TimeEnd;
		public int SendEmail;
		/// <summary>
		/// The tests use 1 running, 2 cancel asked, 3 cancelled, 4 failed, 5 finished; 0 is
		/// waiting.
		/// </summary>
		public int Status;
		public int AutoComplete;
		public string TaskName;
		public string OutputLoc;
		public string Target;
		public string HostIP;
		public string Message;
		public string Query;
		public string ModifiedQuery;
		public string OutputType;
		public string Params;
		public string Created_Table;
	}
}
