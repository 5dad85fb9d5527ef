/*
 * Carries a run id through a SOAP call and appends a trace of it to a daily log file. The
 * constructor reuses an incoming header as it is, or builds one from the TALTAZA_ID setting and
 * the given id or a new GUID. BeginLog stamps the start, WriteQuery and WriteError add marked
 * lines, and EndLog writes a summary with the calling method and the elapsed time. BeginLog must
 * come before EndLog, or the duration is measured from DateTime's default value.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Configuration;
using System.IO;


namespace net.taltaza
{
	/**
	 * Header used to pass soap headers between nodes for trace loggin and auditing.
	 * In the Portal all soap calls are persisted as actions on the Portal_query table
	 * A call is decorated with this header by the portal with a randomly generated 
	 * id (restricted to a 36 char string).  Subsequent calls may add an taltaza_id which
	 * identified a particular registered voservice.
	 */


	public class RunIDHeader : SoapHeader {
		public string TALTAZA_ID;
		public string ID;
	}

	/**
	 * A simple class which is used to indicate that this method
	 * is being recorded in the log.  Use is completely optional at this time.
	 */
	public class RunIDLog : Attribute {
		public RunIDLog() {
		}
	}

	public class RunID {
		
		//holds the soap header and the meat of the runid (is it too long?) 
		public RunIDHeader RID;
		public DateTime TimeStart, TimeEnd;
		public string log_loc;
		
		public static string taltaza_id {
			
			get {
				// Without the setting, the id is NotConfigured, and that text also names the log
				// file.
				return ConfigurationSettings.AppSettings["TALTAZA_ID"] != null?ConfigurationSettings.AppSettings["TALTAZA_ID"]:"NotConfigured";
			}
		}
		
		public RunID(RunIDHeader oldRID, string id) {
			//The portal is the only one who gets to doctor the runid
			if(oldRID != null) RID = oldRID;
			else {
				RunIDHeader rh = new RunIDHeader();
				rh.TALTAZA_ID = taltaza_id;
				rh.ID = id != null?id:System.Guid.NewGuid().ToString();
				RID = rh;
			}
			
			log_loc = ConfigurationSettings.AppSettings["LOG_LOCATION"];
		}

		public void BeginLog() {
			TimeStart = DateTime.Now;
		}

		private void WriteLog(string msg) {
			StreamWriter sw = getwriter();
			sw.WriteLine(msg);
			sw.Close();
		}

		public void WriteQuery(string query) {
			WriteLog("$QUERY: " + query);
		}
		public void WriteError(string error) {
			WriteLog("$ERROR: " + error);
		}

		private StreamWriter getwriter() {
			// log_loc is used as a prefix exactly as configured, with no separator added; each
			// write opens the file, appends and closes it.
			string filename = log_loc + GetLogFileName();
			return (File.Exists(filename))?File.AppendText(filename):File.CreateText(filename);
		}

		public void EndLog() {
			TimeEnd = DateTime.Now;
			// Frame 1 is the method that called EndLog, so that method's name goes into the
			// summary.
			System.Reflection.MethodInfo method = (System.Reflection.MethodInfo)new System.Diagnostics.StackTrace().GetFrame(1).GetMethod();
			StreamWriter sw = getwriter();
			// Produces lines such as #time,id?runid,Search,00:00:01.5, where the last field is
			// TimeEnd - TimeStart.
			sw.WriteLine("#" + DateTime.Now.ToString() + "," + RID.TALTAZA_ID + "?" + RID.ID + "," +
			method.Name + "," + (TimeEnd-TimeStart));
			sw.Close();
		}

		//
		//generate a file name to use for logging based on date and time
		public string GetLogFileName() {
			DateTime dt = DateTime.Now;
			// An id a:b/c becomes a_b_c, and the date parts are unpadded, so day 5 of month 3
			// gives a_b_c_5-3- followed by the year and .log.
			return taltaza_id.Replace(":","_").Replace("/","_") + "_" + dt.Day + "-" + dt.Month + "-" + dt.Year + ".log";
		}
	}
}
