/*
 * Handles an XML preview request entirely during page init. It first updates the selection sets
 * kept in the session from the request parameters. When plotting is requested, it runs a min/max
 * query and builds a Plotter from the result. It then runs a binned data query sized to the inner
 * plot area, draws the points and stores the image stream in the session under ISTREAM.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.IO;

using ms.aq.cview.query;
using ms.aq.cview.draw;
using ms.aq.cview.util;

namespace ms.aq.cview
{
    public class preview : System.Web.UI.Page
    {
        public const string BASETABLE = "BASETABLE";
        protected string dataQ = "No query available";
        protected string error = null;
        /// <summary>
        /// -1 means a reset or not started, 0 no plot type, 1 selections updated, 2 image drawn, 3
        /// failure with error set.
        /// </summary>
        protected int status = -1;
        protected int block_size = 1;
        protected string tokens = null;
        protected string ssid = "";

        protected int width = 0, height = 0;
        protected bool canPlot = false;
        protected ms.aq.cview.util.DBNumber xmin, xmax, xdif, ymin, ymax, ydif;
        protected Serie[] Legend;
        /// <summary>
        /// Pixel margins, so the binned query's area for the default 320x200 is 320-80-25=215 by
        /// 200-25-60=115.
        /// </summary>
        private const int top_m = 25, right_m = 25, 
            bottom_m = 60, left_m = 80;

        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Removal runs before addition, null or empty val and rval are skipped, and the sets are
        /// written back under SSSK.
        /// </summary>
        private SelectionSets getSelectionSets(string ptype, string prefix,
            string val, string rval, string agg)
        {
            SelectionSets ss = (Session["SSSK"] != null)
                               ? (SelectionSets)Session["SSSK"]
                               : new SelectionSets();

            ss.Agg = common.StringToAgg(agg);
            ss.PlotType = ptype;

            if (rval != null && rval != "")
            {
                ss.RemoveSelection(prefix, rval);
            }

            if (val != null && val != "")
            {
                ss.AddSelection(prefix, val);
            }

            Session["SSSK"] = ss;
            return ss;
        }

        private void storeTableInfo(IDataReader reader, string intoTable)
        {
            PlotTable ct = new PlotTable();
            ct.TableName = intoTable;

            for (int i = 0; i < reader.FieldCount; i++)
            {
                // Columns prefixed XDIM_ become X columns and every other column becomes a Y
                // column.
                if (reader.GetName(i).StartsWith("XDIM_"))
                {
                    ct.XCols.Add(reader.GetName(i));
                }
                else
                {
                    ct.YCols.Add(reader.GetName(i));
                }
            }
            
            Session[BASETABLE] = ct;
        }

        private void InitializeComponent()
        {
            
            try
            {
                Response.ContentType = "text/xml";
                string ptype = Request.Params["ptype"];
                string targ = Request.Params["targ"];
                string doReset = Request.Params["reset"];
                long userid = (long)Session["USER"];

                if (doReset != null && doReset == "true")
                {
                    Session["SSSK"] = null;
                    return;
                }
 
                status = 0;
                if (ptype == null) return;

                SelectionSets ss = getSelectionSets(ptype, targ,
                    Request.Params["val"], Request.Params["rval"],
                    Request.Params["agg"]);

                ssid = ss.ComputeIdentifier();

                status = 1;
                if (Request.Params["doplot"] == null || 
                    Request.Params["doplot"] != "true") return;

                block_size = int.Parse(Request.Params["rez"]);
                width = (Request.Params["width"] != null)
                        ? int.Parse(Request.Params["width"].ToString()) : 320;
                height = (Request.Params["height"] != null)
                        ? int.Parse(Request.Params["height"].ToString()) : 200;

                table_cube_interface tc_int = 
                    new table_cube_interface(userid);

                tc_int.TableName = Session[BASETABLE] as string;

                table_query_monkey tqm = 
                    new table_query_monkey(tc_int);

                string query = tqm.BuildMinMax(ref ss);

                DateTime qr = DateTime.Now;
                DataSet data = tc_int.ExecuteQuery(query);

                double queryT = (DateTime.Now - qr).TotalSeconds;

                MemoryStream iMApStream = new MemoryStream();

                int count = -1;
                double calcT = -1;
                qr = DateTime.Now;

                Plotter c = new Plotter(
                    data, ss, width, height,
                    top_m, right_m, bottom_m, left_m,
                    15, 10, 5, 5, block_size);

                string binQuery = tqm.BuildDataQuery(ref ss,
                    width - left_m - right_m,
                    height - top_m - bottom_m,
                    c.XMin, c.XMax, c.XDif,
                    c.YMin, c.YMax, c.YDif,
                    block_size);

                DataSet binned;
                binned = tc_int.ExecuteQuery(binQuery);

                c.DrawPoints(binned, out Legend);
               
                c.Save(iMApStream);
                calcT = (DateTime.Now - qr).TotalSeconds;

                iMApStream.Position = 0;
                Session["ISTREAM"] = iMApStream;

                tokens = PInfoFactory.SS2HTML(tc_int, ss, Legend,
                    count, queryT, calcT, out canPlot);

                status = 2;
            }
            catch (Exception e)
            {
                error = "<pre>" + e.Message + "</pre>";
                status = 3;
            }
        }
    }
}
