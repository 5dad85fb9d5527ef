/*
 * Turns a MyDB table into a chart image. PlotTable previews up to 500 rows, and MakePlot loads the
 * named columns, or every column when none are named, as numeric series. SavePlotAs paints the
 * chart onto a bitmap, writes it as a JPEG under path and returns the matching address under url.
 * PlotArgs carries the size, chart type, legend flag and series names.
 */
using System;
using SoftwareFX.ChartFX.Lite;
using System.IO;
using edu.zennelor.Zaldetor.Jobs;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace edu.zennelor.Zaldetor.Util {
    public class PlotInterface
    {

        public string path = "\\\\plots.example\\output\\ZaldetorOutput\\Plot\\";
        public string url = "http://plots.example/ZaldetorOutput/Plot/";

        public PlotInterface()
        {
        }

        public string PlotTable(long wsid, string tableName)
        {
            return this.PlotTable(wsid, tableName, new PlotArgs());
        }

        public string PlotTable(long wsid, string tableName, PlotArgs args)
        {
            DataSet dataSet = new MyDBJobs().PreviewTable(wsid, tableName, 500, "MYDB");
            Chart chart = MakePlot(dataSet, args);
            // The file is named <wsid>_<tableName>.jpg, so plotting the same table again
            // overwrites it. A tableName with directory parts makes SavePlotAs throw.
            return SavePlotAs(chart, wsid + "_" + tableName + ".jpg");
        }

        /// <summary>
        /// This does the actual plotting
        /// </summary>
        public Chart MakePlot(DataSet ds, PlotArgs args)
        {
            Chart chart = new Chart();
            Console.WriteLine("HERE");
            chart.Location = new System.Drawing.Point(8, 8);
            chart.Size = new System.Drawing.Size(args.Width, args.Height);
            chart.TabIndex = 0;

            // A null Series becomes every column name, and the result is written back into args,
            // so the caller's PlotArgs changes.
            args.Series = CheckSeries(args.Series, ds);
            // Sets up one series per named column and one point per row; values are written
            // between OpenData and CloseData.
            chart.OpenData(COD.Values, args.Series.Length, ds.Tables[0].Rows.Count);
            Console.WriteLine("HERE");
            for(int i = 0; i < args.Series.Length; i++)
            {
                object[] columnValues = DataSetUtils.ColumnValues(ds, args.Series[i]);
                for (int c1 = 0; c1 < columnValues.Length; c1++)
                {
                        // Each cell goes through ToString and double.Parse with the current
                        // culture, so a null or non-numeric cell throws FormatException and stops
                        // the plot.
                        chart.Value[i, c1] = double.Parse( columnValues[c1].ToString() );
                }
            }
            chart.CloseData(COD.Values);
            
            chart.Gallery = args.Type;
            chart.SerLegBox = args.ShowLegend;
            return (chart);
        }

        /// <summary>
        /// Paints at the chart's own size on a WhiteSmoke background with antialiasing; name must
        /// be a bare file name.
        /// </summary>
        public string SavePlotAs(Chart chart, String name)
        {
            // figure out dimensions of our control
            Size size = chart.Size;
            int width = size.Width;
            int height = chart.Size.Height;

            // create a matching bitmap and use a Graphics object to paint the chart onto it
            using (Bitmap bitmap = new Bitmap(width, height))
            using (Graphics g = Graphics.FromImage(bitmap))
            using (SolidBrush background = new SolidBrush(Color.WhiteSmoke))
            {
                // make it a nice background color
                g.FillRectangle(background, 0, 0, width, height);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // paint the chart in GDI+ - do not use the paint event unless you need it.
                chart.Paint(g, new Rectangle(0, 0, width, height), default(SoftwareFX.ChartFX.Lite.Base.PaintFlags));
                // save the bitmap as a JPEG
                if (string.IsNullOrEmpty(name) || name != Path.GetFileName(name))
                {
                    throw new ArgumentException("Invalid plot file name: " + name);
                }
                using (FileStream fs = File.Create(this.path + name))
                    bitmap.Save(fs, ImageFormat.Jpeg);
                return this.url + name;
            }
        }

        protected string[] CheckSeries(string[] series, DataSet ds)
        {
            if (series == null)
            {
                string[] seriesNames = new string[ds.Tables[0].Columns.Count];
                for (int i = 0; i < seriesNames.Length; i++)
                {
                    seriesNames[i] = ds.Tables[0].Columns[i].ColumnName;
                }
                return seriesNames;
            }

            return series;
        }
    }

    /// <summary>
    /// Defaults are 800 by 600 pixels, a scatter chart with the legend shown, and a null Series,
    /// which MakePlot reads as every column.
    /// </summary>
    public class PlotArgs
    {
        public PlotArgs()
        {
            Width = 800;
            Height = 600;

            Type = Gallery.Scatter;
            ShowLegend = true;
        }

        public int Width;
        public int Height;
        public Gallery Type;
        public bool ShowLegend;
        public string Query;
        public string title;
        public string[] Series;
        
    }
}
