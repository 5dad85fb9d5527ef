using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Threading;
using NUnit.Core;
using NUnit.Framework;

namespace edu.zennelor.ZTestS
{
	/// <summary>
	/// Summary description for ZTestLoader.
	/// </summary>
	public abstract class ZTestLoader : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox URLBox;
		protected System.Web.UI.WebControls.Button URLButton;
		private int FAIL_COUNT = 0;
		private int RUN_COUNT = 0;
		private int LEFT = 0;
		private string GID = "";
		protected const string strBoundary = "--boundary";
		protected const bool ONESHOT = false;
		protected ZGroup[] groups;
		protected Hashtable allTests;

		public abstract bool IsInitialized();
        public abstract void LoadGroups();

		public virtual void Page_Load(object sender, System.EventArgs eee) 
		{
			// Buffering is off so each part reaches the browser as soon as it is written. With
			// multipart/x-mixed-replace, each part after a boundary replaces the previous one.
			Response.Buffer = false; 
			Response.ContentType = "multipart/x-mixed-replace;boundary=" + strBoundary ; 
			LoadGroups();
			allTests = new Hashtable();
		}

		public void GlobalUpdate(string status)
		{
			if (STATUS.FAILED == status) 
				FAIL_COUNT++;

			// After one failure in the group, every later update is reported as FAILED, including
			// COMPLETE.
			if (FAIL_COUNT > 0) 
				status = STATUS.FAILED;

			// While tests remain in the group, a COMPLETE update is held back, so the group shows
			// complete only once LEFT is zero. RUNNING and FAILED still go through.
			if (LEFT > 0 && status.CompareTo(STATUS.COMPLETE) == 0) return;

			WriteBoundary();
			// GID is the group most recently set by RunGroups.
			WriteScript("window.parent.updateGlobal(\"" + GID + "\",\"" + status + "\");");
		}

		public void RunTest(string gid, string tid) 
		{
			foreach (ZGroup g in groups) 
			{
				if (g.ID.CompareTo(tid) == 0) 
				{
					foreach (ZTest nt in g.Tests) 
					{
						if (nt.ID.CompareTo(tid) == 0) 
						{
						}
					}
				}
			}
		}
		
		public string GetAllTIDs(ZGroup[] groups) 
		{ 
			if (!IsInitialized()) return "";

			string a_ret = "";
			foreach (ZGroup group in groups)
				foreach (ZTest nt in group.Tests)
					a_ret += nt.ID + ",";

			// Trim drops the trailing comma. With no tests the result is empty.
			return a_ret.Trim(',');
		}

		public string GetGroups(ZGroup[] groups) 
		{ 
			if (!IsInitialized()) return "";

			string a_ret = "";
			foreach (ZGroup group in groups) 
			{
				string ss = "";
				foreach (ZTest nt in group.Tests)
					ss += "runTest('" + nt.ID + "');";

				a_ret += "<h3 id=\"h_" + group.ID + "\"><input style=\"text-align:left;font-weight:bold\" type=\"button\" class=\"ztestButtonH\" value=\"" + group.Title + "\" onclick=\"" + ss + 
					"\" onmouseover=\"showZNode('h_" + group.ID + "','gd_" + group.ID + "');\" onmouseout=\"hideZNode();\"></input></h3>\n"; 
				a_ret += "<div id=\"gd_" + 
					group.ID + "\" class=\"tonsoftext\">" + group.Description + "</div>";

				a_ret += "<table width=\"100%\" class=\"ztestTable\" cellpadding=\"0\" cellspacing=\"1\" id=\"" + group.ID + "\">\n"; 
				foreach (ZTest nt in group.Tests) 
				{      
					a_ret += "<tr><td class=\"ztestBTD\" id=\"ztd_" + nt.ID + "\">\n" +
						"<input type=\"button\" " +
						"onmouseover=\"showZNode('ztd_" + nt.ID + "','td_" + nt.ID + "');\" " +
						"onmouseout=\"hideZNode();\" " +
						"value=\"" + nt.Title + "\" " +
						"class=\"ztestButton\" " +
						"onclick=\"runTest('" + nt.ID + "');\"></input></td>" +
						"<td id=\"s_" + nt.ID + "\" class=\"Ready\">Ready</td>" +
						"<td id=\"m_" + nt.ID + "\" class=\"ztestMessage\" width=\"*\" onmouseover=\"showZNode('m_" 
						+ nt.ID + "','md_" + nt.ID + "');\" onmouseout=\"hideZNode();\"></td>\n";
					a_ret += "<div id=\"td_" + nt.ID + "\" class=\"tonsoftext\">" + nt.Description + "</div>";
					a_ret += "<div id=\"md_" + nt.ID + "\" class=\"tonsoftext\"></div>";
					// Each test is indexed by its ID so ZTestBuf can find it from the session.
					// This must run before any test is requested by ID.
					allTests[nt.ID] = nt;
				}
				a_ret += "</table>\n";
			}
			// put buffer buttons at the end
			a_ret += "\n";
			// There is one hidden iframe per test, named tf_ plus the test ID.
			foreach (ZGroup group in groups) 
			{
				foreach (ZTest nt in group.Tests) 
					a_ret += "<iframe style=\"display:none\" name=\"tf_" + nt.ID + "\"></iframe>\n";
			}

			Session["Z_ALL_TESTS"] = allTests;
			// return the completely processed str_list
			return a_ret;
		}
		
		public void RunGroups() 
		{
			if (!IsInitialized()) return;

			foreach (ZGroup group in groups) 
			{
				GID = group.ID;
				// These counters are per group and are reset before each group because
				// GlobalUpdate reads them.
				FAIL_COUNT = 0;     // total number of tests that failed
				RUN_COUNT = 0;	    // number currently running
				LEFT = 0;			// number left to go
				if (group.Tests == null) continue; // if there aren't tests, we're done here 

				// LEFT is set only when Tests is non-null; a null group keeps all counters at
				// zero.
				LEFT = group.Tests.Length;
				foreach(ZTest nt in group.Tests) 
				{
					Interlocked.Increment(ref RUN_COUNT);
					nt.Status = STATUS.RUNNING;
					Thread zt = new Thread(new ThreadStart(nt.Run));
					// A test started while none of the group runs sends RUNNING.
					if (1 == RUN_COUNT) GlobalUpdate(STATUS.RUNNING);
					zt.Start();
					// Test starts are spaced 100 ms apart.
					Thread.Sleep(100); 
				}
				while(true) // wait for them all to end 
				{
					// The loop ends only when RUN_COUNT is back to zero, checking every 500 ms.
					if (0 == RUN_COUNT) break;
					Thread.Sleep(500);
				}
			}
		}

		// A finished test's report: RunGroups counts it off and the group's status is sent. Tests run
		// alone (ZTestBuf) find no group running.
		public void TestDone(string status)
		{
			lock (this)
			{
				if (RUN_COUNT == 0) return;
				LEFT--;
				GlobalUpdate(status);
				Interlocked.Decrement(ref RUN_COUNT);
			}
		}

		public void ShowError(string error) 
		{
			WriteBoundary();
			// The error text is placed inside a single-quoted script string.
			WriteScript("window.parent.showError('" + error + "');"); 
		}

		public void WriteScript(string s) 
		{
			// write it all in javascript
			Response.Write("<script language=\"javascript\">");
			Response.Write(s);
			Response.Write("</script>\n");
		}

		public void WriteBoundary() 
		{
			// The part header is followed by a blank line, which ends the part's headers.
			Response.Write(strBoundary + "\r\nContent-Type: text/html\r\n\r\n");
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
