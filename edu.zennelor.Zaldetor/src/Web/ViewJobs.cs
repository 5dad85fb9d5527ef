/*
 * Lists one page of the logged-in user's query jobs, with filters for status, target, submit time
 * and task name. During OnInit, initSession fills in session defaults and LoadMenus fills the
 * drop-downs and restores their selections from the session. LoadGrid then builds a where clause
 * and fetches both the rows of the current page and a total count. ReLoadGrid saves the chosen
 * filters to the session, resets the position to zero and redirects back to this page, so the next
 * request rebuilds everything from the session.
 */
namespace edu.zennelor.Zaldetor.Web {
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.WebControls.WebParts;
	using System.Web.UI.HtmlControls;
	using edu.zennelor.Zaldetor.Util;
	using edu.zennelor.Zaldetor.Jobs;

	public class ViewJobs : System.Web.UI.Page {
		#region Variables
		/// <summary>
		/// Page size used when the setSize request parameter is missing or does not parse as an
		/// integer.
		/// </summary>
		private static int defaultSetSize = 50;
		private const string DEFAULT_TIME_SUBMIT = "Today";
		private const string DEFAULT_STATUS = "ANY";
		private const string DEFAULT_TARGET = "ANY";

		protected System.Web.UI.WebControls.DataGrid grid;
		protected System.Data.DataSet ds;
		protected string lmessage;
		private long wsid;
		protected int setSize;
		protected int position;
		protected int totalSetLinks = 0;
		protected int x = 0;
		protected System.Web.UI.WebControls.DropDownList statusDdl;
		protected System.Web.UI.WebControls.DropDownList targetDdl;
		protected System.Web.UI.WebControls.DropDownList sinceDdl;
		private string whereClause;
		protected System.Web.UI.WebControls.Button filterButton;
		protected string stupidVariable;
		protected System.Web.UI.WebControls.TextBox nameBox;
		#endregion

		private void Page_Load(object sender, System.EventArgs e) {
		}

		public void LoadMenus() {
			//setup ddl's and views
			statusDdl.Items.Add(new ListItem(DEFAULT_STATUS));
			targetDdl.Items.Add(new ListItem(DEFAULT_TARGET));
			// Each row's first column becomes one item after the leading ANY entry.
			DataSet statusList = SqlFactory.select("select distinct text from status");
			DataColumn statusColumn = statusList.Tables[0].Columns[0];
			foreach ( DataRow r in statusList.Tables[0].Rows ) {
				statusDdl.Items.Add(new ListItem(r[statusColumn].ToString()));
			}
			DataSet targetList = SqlFactory.select("select distinct target from jobs where webservicesid = " + wsid);
			DataColumn targetColumn = targetList.Tables[0].Columns[0];
			foreach ( DataRow r in targetList.Tables[0].Rows ) {
				targetDdl.Items.Add(new ListItem(r[targetColumn].ToString()));
			}
			// Each item's value holds the starting day as a string, which LoadWhereClause parses
			// back; for example, This Week holds today minus 6 days. All has no separate value.
			sinceDdl.Items.Add(new ListItem(DEFAULT_TIME_SUBMIT, System.DateTime.Today.ToString()));
			sinceDdl.Items.Add(new ListItem("This Week", System.DateTime.Today.AddDays(-6).ToString()));
			sinceDdl.Items.Add(new ListItem("This Month", System.DateTime.Today.AddMonths(-1).ToString()));
			sinceDdl.Items.Add(new ListItem("All"));

			//load previous selections
			sinceDdl.SelectedIndex = sinceDdl.Items.IndexOf(sinceDdl.Items.FindByText((string) Session["TIME_SUBMIT"]));
			// Items are matched by their text, which is what ReLoadGrid stores.
			statusDdl.SelectedIndex = statusDdl.Items.IndexOf(statusDdl.Items.FindByText((string) Session["STATUS"]));
			targetDdl.SelectedIndex = targetDdl.Items.IndexOf(targetDdl.Items.FindByText((string) Session["TARGET"]));
			nameBox.Text = ((string) Session["namelike"]);
		}

		/// <summary>
		/// Only records the choices; the redirect causes the grid to be rebuilt on the next
		/// request.
		/// </summary>
		protected void ReLoadGrid(object sender, System.EventArgs e) {
			Session["TIME_SUBMIT"] = sinceDdl.SelectedItem.Text;
			Session["STATUS"] = statusDdl.SelectedItem.Text;
			Session["TARGET"] = targetDdl.SelectedItem.Text;
			Session["namelike"] = nameBox.Text;
			Session["POSITION"] = 0;
			Response.Redirect("ViewJobs.aspx");
		}

		/// <summary>
		/// Session values decide which filters apply, but the values themselves come from the
		/// controls, which LoadMenus has already set from the session. The last two clauses are
		/// always pushed, so the stack is never empty. Popping reverses push order, and every
		/// clause except the last is followed by " and ". With the defaults the result is
		/// outputtype = 'QUERY' and visibility = 0 and datediff(...) &lt;= 0.
		/// </summary>
		protected void LoadWhereClause() {

			System.Collections.Stack clauses = new System.Collections.Stack();

			if ( Session["STATUS"].ToString().CompareTo("ANY") != 0 ) {
				// Converts the status text to its numeric id; single quotes in the text are
				// doubled first.
				int statusID = int.Parse(SqlFactory.scalar("select status from status where text = '" + statusDdl.SelectedItem.Text.Replace("'", "''") + "'").ToString());
				clauses.Push(" j.status = '" + statusID + "'");
			}
			if ( Session["TARGET"].ToString().CompareTo("ANY") != 0 ) {
				clauses.Push(" target = '" + targetDdl.SelectedItem.Text.Replace("'", "''") + "'");
			}
			if ( Session["TIME_SUBMIT"].ToString().CompareTo("All") != 0 ) {
				// submitted on or after the day the chosen item holds
				clauses.Push(" datediff(dd, timesubmit, getdate()) <= " + (DateTime.Today - DateTime.Parse(sinceDdl.SelectedItem.Value)).Days);
			}
			if ( Session["namelike"].ToString().Length > 0 ) {
				clauses.Push(" taskname like '%" + nameBox.Text.Replace("'", "''") + "%' ");
			}

			clauses.Push(" visibility = " + 0);
			clauses.Push(" outputtype = 'QUERY' ");

			whereClause = "";
			while ( clauses.Count > 1 ) {
				whereClause += clauses.Pop().ToString() + " and ";
			}
			if ( clauses.Count == 1 )
				whereClause += clauses.Pop();
		}

		protected void LoadGrid(object sender, System.EventArgs e) {
			LoadWhereClause();

			//form values to put into query
			ZaldetorJobs zaldetorJobs = new ZaldetorJobs();
			// The elapsed column is hours:minutes:seconds, unpadded, e.g. 1:5:3, and whole days
			// are dropped.
			string elapsedSeconds = "datepart(ss,timeend - timestart)";
			string elapsedMinutes = "datepart(mi,timeend - timestart)";
			string elapsedHours = "datepart(hh,timeend - timestart)";
			string elapsedTime = " convert(varchar, " + elapsedHours + ")+':'+convert(varchar, " + elapsedMinutes + ")+':'+convert(varchar," + elapsedSeconds + ") as elapsed ";
			string target_Query = " (rtrim(convert(char,target))+'/'+rtrim(convert(char,estimate)))as tq ";

			ds = zaldetorJobs.FindJobWithStatusDataSet(wsid, setSize, position, 
			                                      "jobid,taskname,timesubmit,outputtype,target,rows,estimate,query,\r\n\t\t\t\thostip as machine,html as status," + elapsedTime + "," + target_Query, whereClause, false, 60);
			// The call with position -1 and the true flag is read below as a count held in the
			// first cell.
			DataSet jobCountWrapper = zaldetorJobs.FindJobWithStatusDataSet(wsid, setSize, -1, 
			                                                           "jobid,taskname,timesubmit,outputtype,target,rows,estimate,query,\r\n\t\t\t\thostip as machine,html as status," + elapsedTime + "," + target_Query, whereClause, true, 30);

			int jobCount = int.Parse(jobCountWrapper.Tables[0].Rows[0][0].ToString());

			// Rounds up: 120 jobs with a set size of 50 gives 2, and the remainder of 20 makes it
			// 3 set links.
			totalSetLinks = jobCount/setSize;
			if ( jobCount%setSize != 0 ) {
				totalSetLinks++;
			}

			// Truncate long text values, all this to shorten an overly long query
			for ( int nRow = 0; nRow < ds.Tables[0].Rows.Count; nRow++ ) {
				// The last four result columns (machine, the status html, elapsed and target) are
				// never truncated. Other string values longer than 30 characters keep only their first 30.
				for ( int nCol = 0; nCol < ds.Tables[0].Columns.Count - 4; nCol++ ) {

					if ( ds.Tables[0].Rows[nRow][nCol] is string && ds.Tables[0].Rows[nRow][nCol].ToString().Length > 30 )
						ds.Tables[0].Rows[nRow][nCol] = ds.Tables[0].Rows[nRow][nCol].ToString().Substring(0, 30);
				}
			}


			//bind the data and make it readable
			grid.DataSource = ds.Tables[0];
			grid.DataBind();

			// The DataGrid's first child control is its rendered table; row 0 is the header, so
			// header cells are centered and data cells right-aligned.
			Table newtable = (Table) grid.Controls[0];
			for ( int r = 0; r < newtable.Rows.Count; r++ ) {
				newtable.Rows[r].Attributes.Add("height", "2px");
				for ( int c = 0; c < newtable.Rows[r].Cells.Count; c++ ) {
					if ( r == 0 )
						newtable.Rows[r].Cells[c].Attributes.Add("align", "center");
					else
						newtable.Rows[r].Cells[c].Attributes.Add("align", "right");
				}
			}
		}

		#region Web Form Stuff

		/// <summary>
		/// InitializeComponent does all loading before base.OnInit runs, so Page_Load has nothing
		/// left to do.
		/// </summary>
		protected override void OnInit(EventArgs e) {
			InitializeComponent();
			base.OnInit(e);
		}

		private void initSession() {
			// A position passed in the request takes priority over the one saved in the session,
			// and the result is written back to the session.
			object val = ( Request.Params["position"] != null ? Request.Params["position"] : Session["POSITION"] );
			position = ( val != null ? int.Parse(val.ToString()) : 0 );
			Session["POSITION"] = position;

			val = Session["TIME_SUBMIT"];
			Session["TIME_SUBMIT"] = ( val != null ? val : DEFAULT_TIME_SUBMIT );

			val = Session["STATUS"];
			Session["STATUS"] = ( val != null ? val : DEFAULT_STATUS );

			val = Session["TARGET"];
			Session["TARGET"] = ( val != null ? val : DEFAULT_TARGET );

			val = Session["namelike"];
			Session["namelike"] = ( val != null ? val : "" );
			
		}

		/// <summary>
		/// The order of steps matters: LoadWhereClause calls ToString on the session filters, so
		/// initSession must set them first. The login check runs before the USER value is cast.
		/// LoadMenus must run before LoadGrid because the where clause reads the drop-down
		/// selections.
		/// </summary>
		private void InitializeComponent() {
			initSession();
			this.Load += new System.EventHandler(Page_Load);
			WebUtils.CheckLoggedIn(Session, Response, Request);
			wsid = (long) Session["USER"];
			lmessage = Request.Params["lmessage"];
			try {
				setSize = Int32.Parse(Request.Params["setSize"]);
			}
			catch {
				setSize = defaultSetSize;
			}
			LoadMenus();
			LoadGrid(null, null);
		}

		#endregion
	}
}
