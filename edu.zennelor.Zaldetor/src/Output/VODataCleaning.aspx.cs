/*
 * Turns a query result kept in session state into an HTTP response, either as a file download or
 * as an on-page view. Page_Load reads the DataSet stored under RST; if none is stored, it sets
 * noresults and stops. With save=true it wraps the full DataSet and sets download headers;
 * otherwise it wraps a row-capped copy and stores that wrapper under SRST. The "type" parameter
 * then picks DataSet XML, HTML, CSV or VOTable output. HTML output, and CSV shown on the page, set
 * isHTML and fill html or write markup for the page.
 */
namespace edu.zennelor.Zaldetor.Output
{
	using System.Data;

	using System;
	using System.ComponentModel;
	using System.IO;
	using net.taltaza.data;
	using System.Xml.Serialization;

	public class VODataClean : System.Web.UI.Page
	{
		/// <summary>
		/// Upper bound on the cells in the on-page preview; the row cap is derived from it.
		/// </summary>
		public const int CELL_CAP = 10000;
		/// <summary>
		/// Session key for the full DataSet this page reads.
		/// </summary>
		public const string RST = "QUERY_RESULTS";
        /// <summary>
        /// Session key where the capped preview wrapper is stored.
        /// </summary>
        public const string SRST = "SMALL_QUERY_RESULTS";
		protected bool isHTML;
		protected string html;
        public string rArgs;
		protected net.taltaza.data.DataWrapper data;
		protected net.taltaza.data.DataWrapper smalldata;
		protected bool noresults;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
			if(Session[RST] == null)
			{
				noresults = true;
				return;
			}

			bool save = (Request.Params["save"] != null) && (Request.Params["save"].CompareTo("true") == 0);

			string stype = Request.Params["type"];
			stype = (stype != null? stype: "HTML");


			DataSet ds = (DataSet)Session[RST];
			// a statement without results (select ... into) leaves no table to show
			if (ds.Tables.Count == 0) ds.Tables.Add();
			// Counted on the original DataSet, so this is the full row count even after the
			// preview copy is capped.
			int total =ds.Tables.Count>0?ds.Tables[0].Rows.Count:0;

			if(save)
			{
				data = WrapperFactory.GetDataWrapper(ds);
				Response.ContentType = "application/octet-stream";
				
				DateTime date = DateTime.Now;
				// Year, month and day are appended without zero padding.
				string filename = "MyResult_" + date.Year + date.Month + date.Day;
				// This match is case-sensitive, unlike the output switch below, so a lowercase
				// type gets no extension.
				switch(stype)
				{
					case "DATASET":
						filename +=".xml";
						break;
					case "HTML":
						filename +=".html";
						break;
					case "CSV":
						filename +=".csv";
						break;
					case "VOTABLE":
						filename +=".xml";
						break;
					default: break;
				}
						
				Response.AppendHeader("content-disposition", "attachment; filename=" + filename);
			}
			else
			{
				// DataSet.Copy gives a separate copy of the tables and rows, so the preview does
				// not wrap the object kept in session.
				smalldata = WrapperFactory.GetDataWrapper(ds.Copy());
				// Integer division keeps the shown cells near CELL_CAP; 8 columns gives 1250 rows. A
				// table without columns (create table) has no rows to cap.
				smalldata.RowCap = CELL_CAP/Math.Max(1, smalldata.ColCount);
                Session[SRST] = smalldata;
                data = smalldata;
			}
			switch(stype.ToUpper())
			{
				case "DATASET":
					DataSet shown = DataSetWrapper.Wrapper2DataSet(data);
					XmlSerializer serializer = new XmlSerializer(typeof (DataSet));
					StringWriter w = new StringWriter();
					serializer.Serialize(w, shown);
					string xml = w.ToString();
					// A StringWriter writes a utf-16 XML declaration; only that label is
					// rewritten.
					xml = xml.Replace("encoding=\"utf-16\"", "encoding=\"utf-8\"");
					if(!save)
						Response.ContentType = "text/xml";
					Response.Write(xml);
					break;

				case "HTML":
					this.isHTML = true;
					this.html = "";
					if(!save)
					{
						this.html += "<p id=\"wholething\" style=\"font-style:italic\">";
						// The note about truncation appears only when the cap hid some rows.
						if(total>data.RowCount)
						{
							this.html += "Only the first " + data.RowCount + " of " + total + " rows are displayed for this query.  Please click 'Save' to get all " + total + " rows.";
						}
						else
						{
							this.html += total +" row(s)";
						}
						this.html +="</p>";
					}

					html += "<div id=\"data_table\">"+WrapperFactory.Wrapper2HTML(data, "rsttable","alt",null,null,"alt","0","0", save?  -1: 2000)+"</div>";
					break;

				case "CSV":
					// CSV on the page uses "<br>" line breaks so its rows render as separate lines
					// in HTML.
					this.isHTML = !save;
					string newline = (save? "\n" : "<br>");
					Response.Write(WrapperFactory.Wrapper2CSV(data, newline));
					break;

				case "VOTABLE":
                        net.taltaza.VOTable.VOTABLE votable = VOTableWrapper.Wrapper2VOTable(data);
                        XmlSerializer serializer1 = new XmlSerializer(typeof(net.taltaza.VOTable.VOTABLE));
                        StringWriter sw = new StringWriter();
                        serializer1.Serialize(sw, votable);
                        string xml1 = sw.ToString();
                        xml1 = xml1.Replace("encoding=\"utf-16\"", "encoding=\"utf-8\"");
                        if (!save)
                            Response.ContentType = "text/xml";
                        Response.Write(xml1);
                        break;

				default: break;
			}

		}

       /// <summary>
       /// InitializeComponent runs before base.OnInit so the private Page_Load is attached to Load.
       /// </summary>
       protected override void OnInit(EventArgs e)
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
   
	}
}
