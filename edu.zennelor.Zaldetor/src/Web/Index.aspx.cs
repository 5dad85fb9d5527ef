namespace edu.zennelor.Zaldetor.Web
{
using System; using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using edu.zennelor.Zaldetor.Users;
using edu.zennelor.Zaldetor.Util;

	/// <summary>
	/// Summary for groups index page.
	/// </summary>
	public class GroupsIndex : System.Web.UI.Page
	{
		protected string                lmessage;
		
		protected long                  wsid;
		protected bool                  loggedin;
		
		protected DataSet               inviteDataSet;
		protected DataGrid              inviteGrid;
		protected Group[]               groups;
		
		/// <summary>
		/// Being static, this one instance is shared by every request to the page.
		/// </summary>
		private static ZaldetorGroups CGroups = new ZaldetorGroups();
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			lmessage = Request.Params["lmessage"];
			loggedin = !(Session["USER"] == null);
			if (loggedin)
			{
				// The session value must be a boxed long; any other type throws
				// InvalidCastException.
				wsid = (long) Session["USER"];
			}
			
			// This runs even when no user is in the session, so wsid then keeps its default of 0.
			groups = CGroups.FindGroups(wsid, true);
		}

		
		protected void LoadInvite()
		{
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
		


	}
		

}
