/*
 * Builds an HTML fragment for a parent frame from request parameters: a plot-type form, a series,
 * or the members of a dimension or hierarchy, chosen by how many tokens the uid yields. It also
 * sets a script that calls back into the parent window. The session supplies the user id and base
 * table, and a new atab replaces any stored selection sets.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using ms.aq.cview;
using edu.zennelor.Zaldetor.Web;
using ms.aq.cview.query;
using ms.aq.cview.util;

namespace ms.aq.cview
{
	/// <summary>
	/// load_members.
	/// </summary>
	public class load_members : System.Web.UI.Page
	{
		//input
		protected string members;
		protected string uid,prefix,sel,onload,newseries,atab;	
		util.table_cube_interface tci;
		private bool loggedin;
		private long wsid;

		protected override void OnInit(EventArgs e)
		{
			// All page output is built here, before base.OnInit runs.
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{   

			WebUtils.CheckLoggedIn(this.Session,this.Response,this.Request);
			this.loggedin = ( Session["USER"] != null );
			this.wsid = (long)Session["USER"];

			prefix = Request.Params["prefix"];
			atab = Request.Params["atab"];

			tci = new table_cube_interface(wsid);
			if( atab != null )
			{
				Session["BASETABLE"] = atab;
				SelectionSets sssk = Session["SSSK"] as SelectionSets;
				if( sssk != null )
					Session["SSSK"] = new SelectionSets();
			}
			else
				atab = Session["BASETABLE"] as string;

			tci.TableName = atab;
			PrefixDecoder pd = new PrefixDecoder( prefix );
			
			if( Request.Params["loadptype"] != null )
			{
				string type = Request.Params["type"];
				switch( type )
				{
					case "p1":
						members = html_factory.GetP1HTML(tci);
						break;
					default:
						throw new Exception("Unknown plot type '"+type+"'");
				}
				this.onload = "window.parent.ptm.SetPlotType();window.parent.ceb.ReToggleAll();";
				return; 
			}
			if( Request.Params["loadseries"] != null )
			{
				members = html_factory.GetP1SeriesHTML(tci,pd.SeriesNum);
				this.onload = "window.parent.sm.SetNewSeries('"+JsStringContent(prefix)+"');";
				return;
			}

			uid = Request.Params["uid"];
			sel = Request.Params["sel"];
			newseries = Request.Params["loadconditions"];

			StringCollection scUIDtokens = common.UID2Tokens(uid);

			int ict = scUIDtokens.Count;
			switch( ict )
			{
				case 0:
					throw new Exception("not enough tokens");
				case 1:
				{   
					string title;
					VDimension vdim = tci.GetDimension(uid);
					members =html_factory.GetDimensionHTML(tci, out title, prefix, vdim, !pd.ShouldExpandHierarchy, pd.HierarchiesAreSelectable);
					this.onload = this.onload + 
						"window.parent.ceb.SetMembers('"+JsStringContent(prefix+"p_"+uid)+"');";
					break;
				}
				case 2:
				{   
					VHierarchy vh = tci.GetHierarchy(uid);
					members =html_factory.GetHierarchyHTML( tci, prefix, vh );
					this.onload = this.onload + 
						"window.parent.ceb.SetMembers('"+JsStringContent(prefix+"p_"+uid)+"');";
					break;
				}
				default:
					throw new Exception(scUIDtokens.Count+" tokens nyi");
			}
		}

		private static string JsStringContent(string s)
		{
			if( s == null )
				return string.Empty;
			StringBuilder sb = new StringBuilder(s.Length);
			foreach( char c in s )
			{
				if( (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '_' )
					sb.Append(c);
				else
					sb.Append("\\u").Append(((int)c).ToString("x4"));
			}
			return sb.ToString();
		}
	}
}
