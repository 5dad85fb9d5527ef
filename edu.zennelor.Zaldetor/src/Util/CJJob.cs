using System;

namespace edu.zennelor.Zaldetor.Util
{
	/// <summary>
	/// A job as the jobs web service lists it (see DataConverter.dataTable2CJJob).
	/// </summary>
	public class CJJob
	{
		public long JobID;
		public int Queue;
		public long Rows;
		public long WebServicesID;
		public DateTime TimeSubmit;
		public DateTime TimeStart;
		public DateTime TimeEnd;
		public int Status;
		public string TaskName;
		public string OutputLoc;
		public string Context;
		public string Error;
		public string Query;
		public string Type;
	}
}
