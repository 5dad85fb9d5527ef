/*
 * Two field-only records: PortalJob holds a submitted job's status, result and timing, and
 * SessionJob holds a query tied to a session, a target and a plan id.
 */
using System;

namespace net.taltaza {

	public class PortalJob {
		public long Id;
		public string Status;
		public string Message;
		public string Result;
		public string EPlan;
		public DateTime TimeSubmit;
		public DateTime TimeEnd;
	}
 
	public class SessionJob {

		public string ResultType;
		public string RealResultType;
		public string Status;//VLD - VALIDATED, MAX - TOOMUCH, SBT - SUBMITTED, DLD - DOWNLOADED, ERR - ERROR 
		public string Query;
		public string Target;
		public string SessionID;
		public long PlanID;
	}

}
