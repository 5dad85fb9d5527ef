using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using NUnit.Core;
using NUnit.Framework;

namespace edu.zennelor.ZTestS
{
	public class ZTestBuf : System.Web.UI.Page
	{
		protected ZTest zt;
		public virtual void Page_Load(object sender, System.EventArgs eee) 
		{
			// tid is a test ID issued by GetGroups.
			string par = Request.Params["tid"];
			if (par==null) return;
			Hashtable ht = Session["Z_ALL_TESTS"] as Hashtable;
			// A missing table and an unknown ID are both reported to the parent page's zerror as a
			// timed-out session.
			if (ht != null) 
			{
				zt = ht[par] as ZTest;
				if (zt != null)
					zt.Run();
				else 
					Response.Write("<script language=\"javascript\">window.parent.zerror('Your session has timed out.  Please reload this page and try again.');</script>");
			}
			else 
				Response.Write("<script language=\"javascript\">window.parent.zerror('Your session has timed out.  Please reload this page and try again.');</script>");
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
