/*
 * Keeps a count of live sessions and a list of users that every application instance shares.
 * Session_Start adds to the count, gives each session a 60-minute timeout and sets its "DEBUG"
 * entry to "false". Session_End lowers the count and removes the session's "userid" value from the
 * shared list.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using edu.zennelor.Zaldetor.Users;

namespace edu.zennelor.Zaldetor
{
	public class Global : System.Web.HttpApplication
	{
		/// <summary>
		/// Static, so all application instances share it; events run on many threads, so it changes
		/// only through Interlocked.
		/// </summary>
		public static int SessionCount;
		// one list for every application instance the runtime makes
		public static ArrayList users = ArrayList.Synchronized(new ArrayList());
		public Global()
		{
			InitializeComponent();
		}	
		
		protected void Application_Start(Object sender, EventArgs e)
		{

		}
 
		protected void Session_Start(Object sender, EventArgs e)
		{
			System.Threading.Interlocked.Increment(ref SessionCount);
			Session.Timeout = 60;
			Session["DEBUG"] = "false";
		}

		protected void Application_BeginRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_EndRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_AuthenticateRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_Error(Object sender, EventArgs e)
		{

		}

		protected void Session_End(Object sender, EventArgs e)
		{
			System.Threading.Interlocked.Decrement(ref SessionCount);
			
			// ArrayList.Remove drops the first equal entry and does nothing when the value is
			// missing or null.
			users.Remove(Session["userid"]);
		}

		protected void Application_End(Object sender, EventArgs e)
		{

		}
			
		#region Web Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
		}
		#endregion
	}
}
