using System;

namespace edu.zennelor.Zaldetor.Util
{
	/// <summary>
	/// A server as the jobs web service lists it (see DataConverter.dataTable2CJServer).
	/// </summary>
	public class CJServer
	{
		public string Name;
		public int TimeOut;
		public string Context;
		public string DBUser;
		public string DBPw;
		public string DBMachine;
		public string DBCatalog;
		public int ExecCap;
		public string GPriv;
	}
}
