/*
 * Renders a plot into an in-memory bitmap and writes it out as PNG. The constructor takes the X
 * bounds from the range selection's min/max columns. It takes the Y bounds as the union over every
 * series. It then fills the background and draws the frame and ticks; getTickVal widens each axis
 * to round tick values. DrawPoints then paints each row's defined values as a pixel or square per
 * series, with brightness scaled by hit count. Save flushes the shared Graphics and encodes the
 * bitmap. ColorLine and ColorTriangle supply successive hues for the legend entries.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.IO;
using ms.aq.cview.query;
using ms.aq.cview.util;

using System.Data;

namespace ms.aq.cview.draw
{
    public class Plotter
    {
	#region variables
	
	public const int MINIMUM_BAR_WIDTH = 12;
	public const float FULL=Int16.MinValue;

        public static Color BCKGRND = Color.FromArgb(235, 235, 235);
        public static Color FGRND = Color.FromArgb(0, 0, 0);

        /// <summary>
        /// Brightness range used by adjustColor: the fewest hits map to 0.45 and the most to 0.45 +
        /// 0.55 = 1.0.
        /// </summary>
        private const float VMIN = 0.45f;
        private const float VDIF = 0.55f;

        /// <summary>
        /// Bitmap and its Graphics are created once in the constructor and shared by the tick
        /// drawing, DrawPoints and Save.
        /// </summary>
        private Bitmap bMap;
        private Graphics g;

        /// <summary>
        /// Filled by setBounds from the min/max table, then replaced in drawTicks by tick-aligned
        /// bounds, so the stored values are the rounded axis range.
        /// </summary>
        public DBNumber XMin, XMax, XDif;
        public DBNumber YMin, YMax, YDif;

        public int Width;
        public int Height;
        public int TopMargin;
        public int RightMargin;
        public int BottomMargin;
        public int LeftMargin;
        public int MajorTicks;
        public int MinorTicks;
        public int InnerWidth; //width minus left and right margins
        public int InnerHeight; //height minus top and bottom margins
        public int TickWidth;
        public int MinorTickWidth;
        /// <summary>
        /// Side in pixels of each painted point; a value of 1 writes single pixels with SetPixel
        /// instead of filling squares.
        /// </summary>
        public int BlockSize;

        #endregion
	#region plot methods
        /// <summary>
        /// Keeps the text after the last '.', then trims '&amp;', '[' and ']' in turn from both
        /// ends. For example, "[a].&amp;[5]" gives "&amp;[5]", then "[5]", then "5]", then "5".
        /// Text with no '.' is kept whole.
        /// </summary>
        private string dollup(string s)
        {
            int i = s.LastIndexOf('.') + 1;
            string ss = s.Substring(i, s.Length - i);
            return ss.Trim(new char[] { '&' }).Trim(new char[] { '[' }).Trim(new char[] { ']' });
        }

        /// <summary>
        /// Bounds must be computed before drawCanvas, because the tick drawing reads and rewrites
        /// them. If there is no range or series selection, setBounds throws before anything is
        /// drawn.
        /// </summary>
        public Plotter(DataSet minMax, SelectionSets ss, int width, int height, int top_m, int right_m, int bottom_m,
            int left_m, int major_ticks, int tick_width, int minor_ticks, int minor_tick_width, int block_size)
        {
            Width = width; Height = height; TopMargin = top_m; BottomMargin = bottom_m;
            LeftMargin = left_m; RightMargin = right_m; MajorTicks = major_ticks;
            MinorTicks = minor_ticks;
            TickWidth = tick_width; MinorTickWidth = minor_tick_width;
            BlockSize = block_size;
            bMap = new Bitmap(width, height);
            g = Graphics.FromImage(bMap);
            g.SmoothingMode = SmoothingMode.Default;
            g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
            setBounds(minMax, ss);
            drawCanvas();
        }

        /// <summary>
        /// X comes from the first entry of the "p1r" collection. Y is the smallest min and the
        /// largest max over all "p1s" series. A series prefix whose collection is empty makes the
        /// indexer throw ArgumentOutOfRangeException and is skipped.
        /// </summary>
        private void setBounds(DataSet minMax, SelectionSets ss)
        {
            StringCollection sc = ss.GetCollection("p1r");
            if (sc.Count == 0)
            {
                throw new Exception("Cannot plot, no range selected.");
            }
            ICollection drawingPanes = ss.GetPrefixes("p1s");
            if (drawingPanes.Count == 0)
            {
                throw new Exception("Cannot plot, no series added");
            }
            string s;
            s = common.debracket(sc[0]);
            GetBoundsFromMinMaxTable(s, minMax.Tables[0], out XMin, out XMax, out XDif);

            // A zero-width range is widened by one on each side so later divisions by XDif are
            // never by zero. For example, min = max = 5 gives 4..6 with a dif of 2.
            if (XDif.CompareTo(0) == 0)
            {
                XMin = XMin.Sub(1);
                XMax = XMax.Add(1);
                XDif = DBNumber.Dif(XMax, XMin);
            }

            string dp;
            string m;
            DBNumber seriesMin, seriesMax, seriesDif;
            foreach (string drawingPane in drawingPanes)
            {
                dp = drawingPane;
                try
                {
                    m = ss.GetCollection(dp)[0];
                }
                catch (ArgumentOutOfRangeException)
                {
                    continue;
                }
                s = common.debracket(m);
                GetBoundsFromMinMaxTable(s, minMax.Tables[0], out seriesMin, out seriesMax, out seriesDif);
                // On the first counted series YMax and YMin are still null, so that series' bounds
                // are taken as they are.
                if (YMax == null || seriesMax.GT(YMax))
                {
                    YMax = seriesMax;
                }
                if (YMin == null || seriesMin.LT(YMin))
                {
                    YMin = seriesMin;
                }                
            }

            // Every series prefix may have been skipped.
            if (YMax == null)
            {
                throw new Exception("Cannot plot, no series added");
            }
            YDif = DBNumber.Dif(YMax, YMin);
            // Same widening as for X: a flat series range gets one unit added below and above.
            if (YDif.CompareTo(0) == 0)
            {
                YMin = YMin.Sub(1);
                YMax = YMax.Add(1);
                YDif = DBNumber.Dif(YMax, YMin);
            }

        }

        /// <summary>
        /// Reads row 0 of the table at the columns col_nb + "_MIN" and col_nb + "_MAX". For
        /// example, "ra" reads "ra_MIN" and "ra_MAX". dif is max minus min.
        /// </summary>
        public static void GetBoundsFromMinMaxTable(string col_nb, DataTable minMaxSet,
            out DBNumber min, out DBNumber max, out DBNumber dif)
        {
            min = DBNumberFactory.Object2DBNumber(minMaxSet.Rows[0][col_nb + "_MIN"]);
            max = DBNumberFactory.Object2DBNumber(minMaxSet.Rows[0][col_nb + "_MAX"]);
            dif = DBNumber.Dif(max, min);
        }

        public void Save(Stream s)
        {            
            // Flush pushes pending Graphics operations to the bitmap before it is encoded.
            g.Flush();
            bMap.Save(s, ImageFormat.Png);
        }
        /// <summary>
        /// Paints the whole bitmap in the background color, then draws the frame, ticks and labels,
        /// and returns drawTicks' result.
        /// </summary>
        private ArrayList drawCanvas()
        {
            //background
            g.FillRectangle(new SolidBrush(BCKGRND), 0, 0, Width, Height);

            ArrayList points = drawTicks();
            
            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            Font _font = new Font("Arial", 14, FontStyle.Bold);
            return points;

        }

        /// <summary>
        /// Maps val to a pixel offset: (val - val_min) / val_dif times the pixel span, floored. For
        /// example, val 25, min 0, dif 100 and span 400 give floor(0.25 * 400) = 100.
        /// </summary>
        private static int toPix(int pixdif, DBNumber val, DBNumber val_dif, DBNumber val_min)
        {
            DBNumber val_in_pix = DBNumber.Dif(val, val_min);
            return (int)Math.Floor(DBNumber.DivR(val_in_pix, val_dif) * pixdif);
        }
        /// <summary>
        /// Draws the inner frame, then handles each axis in the same way. getTickVal picks a start,
        /// step and count. The axis bounds are reset to start .. start + count * step so the ticks,
        /// and any later toPix use, share one scale. Major ticks go on both opposite frame edges.
        /// Minor ticks are drawn count * MinorTicks times at step / MinorTicks spacing. Interior
        /// ticks 1..count-1 get labels rotated 30 degrees.
        /// </summary>
        private ArrayList drawTicks()
        {
            Pen p = new Pen(new SolidBrush(FGRND), 1);
            // Inner sizes are first computed here, so they are valid only after the constructor
            // has drawn the canvas.
            InnerWidth = Width - LeftMargin - RightMargin;
            InnerHeight = Height - TopMargin - BottomMargin;
            g.DrawRectangle(p, LeftMargin, TopMargin, InnerWidth, InnerHeight);
            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            Font f = new Font("Arial", 8);
            
            System.Console.WriteLine("YAXIS:\n\tMIN=" + YMin + ", MAX=" + YMax + ", DIF=" + YDif);
            TickVal tv;
            tv = getTickVal(YMin, YMax, YDif, MajorTicks);
            System.Console.WriteLine("\tx0 = " + tv.x0 + ", dx = " + tv.dx + ", n = " + tv.n);
            // For example, a tick result of x0 = 0, dx = 20 and n = 5 sets YMin 0, YMax 100 and
            // YDif 100.
            YMin = tv.x0;
            YMax = YMin.Add(tv.dx.Mult(tv.n));
            YDif = DBNumber.Dif(YMax, YMin);

            int y;
            for (int i = 0; i < tv.n; i++)
            {
                y = TopMargin + toPix(InnerHeight, tv.x0.Add(tv.dx.Mult(i)), YDif, YMin);
                g.DrawLine(p, LeftMargin, y, LeftMargin + TickWidth, y);
                g.DrawLine(p, Width - RightMargin - TickWidth, y, Width - RightMargin, y);
            }
            for (int i = 0; i < tv.n * MinorTicks; i++)
            {
                y = TopMargin + toPix(InnerHeight, tv.x0.Add(tv.dx.Div(MinorTicks).Mult(i)), YDif, YMin);
                g.DrawLine(p, LeftMargin, y, LeftMargin + MinorTickWidth, y);
                g.DrawLine(p, Width - RightMargin - MinorTickWidth, y, Width - RightMargin, y);
            }
            string mm = "";
            // Height of one major interval, used as the label box height and spacing.
            int hh = InnerHeight / tv.n;
            Rectangle rr = new Rectangle(0, 0, LeftMargin, hh - 2);
            sf.Alignment = StringAlignment.Far;
            for (int i = 1; i < tv.n; i++)
            {
                // Label i sits i intervals above the bottom margin, raised 5 px.
                rr.Y = Height - BottomMargin - (i * hh) - 5;
                mm = tv.x0.Add(tv.dx.Mult(i)).ToString();
                // Moves the origin to the right edge of the left margin and rotates about it. The
                // undo calls below must run in reverse order to restore the transform before the
                // next label.
                g.TranslateTransform(rr.X + rr.Width, rr.Y);
                g.RotateTransform(30);
                using (Font font = new Font("Arial", 8))
                using (SolidBrush sb = new SolidBrush(FGRND))
                    g.DrawString(mm, font, sb, new Rectangle(-rr.Width, 0, rr.Width, rr.Height), sf);
                g.RotateTransform(-30);
                g.TranslateTransform(-(rr.X + rr.Width), -rr.Y);
            }

            System.Console.WriteLine("XAXIS:\n\tMIN=" + XMin + ", MAX=" + XMax + ", DIF=" + XDif);
            tv = getTickVal(XMin, XMax, XDif, MajorTicks);
            System.Console.WriteLine("\tx0 = " + tv.x0 + ", dx = " + tv.dx + ", n = " + tv.n);
            XMin = tv.x0;
            XMax = XMin.Add(tv.dx.Mult(tv.n));
            XDif = DBNumber.Dif(XMax, XMin);
            int x;
            for (int i = 0; i < tv.n; i++)
            {
                x = LeftMargin + toPix(InnerWidth, tv.x0.Add(tv.dx.Mult(i)), XDif, XMin);
                g.DrawLine(p, x, TopMargin + InnerHeight, x, TopMargin + InnerHeight - TickWidth);
                g.DrawLine(p, x, TopMargin, x, TopMargin + TickWidth);
            }
            for (int i = 0; i < tv.n * MinorTicks; i++)
            {
                x = LeftMargin + toPix(InnerWidth, tv.x0.Add(tv.dx.Div(MinorTicks).Mult(i)), XDif, XMin);
                g.DrawLine(p, x, TopMargin + InnerHeight, x, TopMargin + InnerHeight - MinorTickWidth);
                g.DrawLine(p, x, TopMargin, x, TopMargin + MinorTickWidth);
            }
            hh = InnerWidth / tv.n;
            // X labels sit just below the frame, in boxes one major interval wide.
            rr = new Rectangle(0, Height - BottomMargin + 1, InnerWidth / tv.n, BottomMargin);
            p.Color = FGRND;
            sf.Alignment = StringAlignment.Near;
            for (int i = 1; i < tv.n; i++)
            {
                rr.X = LeftMargin + toPix(InnerWidth, tv.x0.Add(tv.dx.Mult(i)), XDif, XMin);
                // Label value x0 + i * dx, the same value used for the tick's position.
                mm = tv.dx.Mult(i).Add(tv.x0).ToString();
                g.TranslateTransform(rr.X, rr.Y);
                g.RotateTransform(30);
                using (Font font = new Font("Arial", 8))
                using (Brush pb = p.Brush)
                    g.DrawString(mm, font, pb, 0, 0, sf);
                g.RotateTransform(-30);
                g.TranslateTransform(-rr.X, -rr.Y);
            }

            return null;

        }

        /// <summary>
        /// Chooses start x0, step dx and count n so that x0 &lt;= min and x0 + n * dx &gt;= max.
        /// dif / ticks is scaled by powers of ten into about 1..10, with the exponent tracked in
        /// exp2, then snapped to 1, 2, 5 or 10. Example with min 0, max 100, dif 100 and ticks 5: d
        /// = 20, scaled to 2.0 with exp2 = 1, snapped to 2, so dx = 20. Then x0 = 20 * (0 / 20) = 0
        /// and n = round(100 / 20) = 5, and neither adjustment loop runs.
        /// </summary>
        private static TickVal getTickVal(DBNumber min, DBNumber max, DBNumber dif, int ticks)
        {
            DBNumber x0 = min;
            DBNumber dx = DBNumberFactory.Object2DBNumber(-1);
            // An integer range with fewer units than requested ticks uses one tick per unit. For
            // example, dif 3 with ticks 10 gives dx 1 and n 3.
            if (dif is DBInt && (long)ticks > (long)dif)
            {
                TickVal tv = new TickVal();
                tv.x0 = min; tv.dx = new DBInt(1); tv.n = (int)(long)dif;
                return tv;
            }
            DBNumber d = dif.Div(ticks);
            double divisor = (double)d;
            long exp2 = 0;
            int n = ticks;
            bool startsAtMinValue = true;
            // A zero step returns two ticks starting at 0, with a step equal to min.
            if (d.CompareTo(0) == 0)
            {
                TickVal tv = new TickVal();
                tv.x0 = (DBNumber)((double)(((long)min) - ((long)min)));
                tv.n = 2;
                tv.dx = min;
                return tv;
            }
            if (d.GT(10))
            {
                //divide by 10 until number is 1.?<#<10
                while (divisor > 10.0)
                {
                    divisor /= 10.0;
                    exp2++;
                }
            }
            else if (d.LT(1))
            {
                //multiply by 10 until number is 1.?<#<10
                while (divisor < 1.0)
                {
                    divisor *= 10.0; exp2--;
                }
            }
            else if (d.LT(0))
            {
                startsAtMinValue = false;
            }

            // Snapping thresholds: below 1.5 becomes 1, below 3 becomes 2, below 5 becomes 5, and
            // everything else becomes 10.
            if (divisor < 1.5)
            {
                divisor = 1;
            }
            else if (divisor < 3.0)
            {
                divisor = 2;
            }
            else if (divisor < 5.0)
            {
                divisor = 5;
            }
            else
            {
                divisor = 10;
            }
            if (startsAtMinValue)
            {
                dx = (DBNumber)(divisor * Math.Pow(10.0, exp2));

                // An integer min uses integer division, which truncates. A float min rounds to the
                // nearest step multiple, so x0 can land above min and is corrected below. For
                // example, min 37.0 with dx 20 gives round(1.85) = 2, so x0 = 40.
                if (min is DBInt)
                {
                    divisor = (long)min / (long)dx;
                }
                else
                {
                    divisor = Math.Round(((double)min) / (double)dx);
                }

                x0 = (DBNumber)(((double)dx) * divisor);

                // For number types that are neither DBInt nor DBFloat, n keeps the requested tick
                // count before the adjustment loops.
                if (min is DBInt)
                {
                    double res2 = Math.Round(((long)max - (long)x0) / (double)dx);
                    n = int.Parse(res2.ToString());
                }
                else if (min is DBFloat)
                {
                    n = int.Parse(Math.Round(((((double)max) - ((double)x0))) / (double)dx).ToString());
                }
            }
            try
            {
                // Steps x0 down one dx at a time until it no longer exceeds min, adding a tick
                // each time so the top end stays put. For example, 40 becomes 20 for min 37.
                if (x0.GT(min))
                {
                    while (x0.GT(min))
                    {
                        x0 = x0.Sub(dx);
                        n++;
                    }
                }
                // Adds ticks until x0 + n * dx reaches max, so the axis covers the whole data
                // range.
                if (dx.Mult(n).Add(x0).LT(max))
                {
                    while ((dx.Mult(n).Add(x0)).LT(max))
                    {
                        n++;
                    }
                }
                TickVal tv = new TickVal();
                tv.x0 = x0;
                tv.n = n;
                tv.dx = dx;
                return tv;
            
        }
            catch (Exception ex)
            {
                // Rethrows with the bounds appended to the message to show which range failed.
                throw new Exception(ex + "\n" + min + ", " + max);
            }
        }


        /// <summary>
        /// Adjust color brightness (v) with respect to 
        /// the number of hits per datapoint
        /// </summary>
        /// <param name="wc">Color of datapoint represented as a HSV model</param>
        /// <param name="pp">The datapoint being colored, containing number of hits.</param>
        private void adjustColor(WebColor wc, PlotPoint pp)
        {
            // A HitDif of 0 means the series' hit counts did not vary, so the point is drawn at
            // full brightness.
            if (pp.HitDif == 0)
            {//there was no adjustment made prior to now
                wc.setV(1f);
                return;
            }
            if (pp.Hits > pp.HitMax || pp.Hits < pp.HitMin)
            {
                throw new Exception("Hit count out of range: " + pp.HitMin + ", " + pp.HitMax + ": " + pp.Hits);
            }
            // The division is done in float. For example, HitMin 10, HitMax 30 and Hits 20 give
            // 0.45 + 0.55 * 10 / 20 = 0.725.
            wc.setV(VMIN + VDIF * (pp.Hits - pp.HitMin) / pp.HitDif);
        }
        /// <summary>
        /// Initialization is keyed on totr, the count of painted points, not on the row index.
        /// InitRowPoints and initLegend therefore run again for each leading row that paints
        /// nothing. When there are no rows, legend stays null and 0 is returned. Each painted point
        /// increments its series' SCount and the total that is returned.
        /// </summary>
        public int DrawPoints(DataSet dspoints, out Serie[] legend)
        {

            Pen p = new Pen(new SolidBrush(FGRND), 1);
            int totr = 0;
            int nr = 0;
            PlotPoint[] rst=null;
            legend=null;
            ColorLine cl=new ColorLine();

            foreach (DataRow dr in dspoints.Tables[0].Rows)
            {
                if (totr == 0)
                {
                    rst = InitRowPoints(dspoints);
                }
                LoadRowPoints(rst, dr, dspoints);
                if (totr == 0)
                {
                    legend = initLegend(rst);
                }
                for (int i = 0; i < rst.Length; i++)
                {
                    // A point is painted only when both its X and its Y are defined.
                    if (rst[i].Y != Settings.AXI_UNDEF && rst[i].X != Settings.AXI_UNDEF)
                    {
                        int x, y;
                        if (BlockSize == 1)
                        {
                            // X and Y are grid cell indices scaled by BlockSize and offset by the
                            // margins. For example, X 3, BlockSize 4 and LeftMargin 50 give x =
                            // 62.
                            x = rst[i].X * BlockSize + LeftMargin;
                            y = rst[i].Y * BlockSize + TopMargin;
                        }
                        else
                        {
                            x = rst[i].X * BlockSize + LeftMargin;
                            y = rst[i].Y * BlockSize + TopMargin;
                        }
                        adjustColor(legend[i].WColor, rst[i]);
                        p.Color = legend[i].WColor.GetColor();
                        if (BlockSize == 1)
                        {
                            bMap.SetPixel(x, y, legend[i].WColor.GetColor());
                        }
                        else
                        {
                            g.FillRectangle(p.Brush, x, y, BlockSize, BlockSize);
                        }
                        legend[i].SCount++;
                        totr++;
                    }
                               
                }
                nr++;
            }
            return totr;
        }

        /// <summary>
        /// Builds one Serie per point column, labelled with the column name. Each call starts a new
        /// ColorLine, so every plot gets the same color sequence, starting at hue 155 + 67 = 222.
        /// </summary>
        private static Serie[] initLegend(PlotPoint[] points)
        {
            Serie[] ss = new Serie[points.Length];
            ColorLine cl = new ColorLine();
            int r, g, b;
            for (int i = 0; i < ss.Length; i++)
            {
                cl.newColor(out r, out g, out b);
                ss[i] = new Serie(points[i].SeriesLabel, new WebColor(r, g, b));
            }
            return ss;
        }

        private static RectangleF point2Pixel(RectangleF src, Rectangle dest)
        {
            return new RectangleF(0, 0, (src.Width / (dest.Width) * 2), src.Height / (dest.Height) * 2);
        }
        /// <summary>
        /// Column 0 must hold X and the "HITS" column the hit count; a row whose X is not an int
        /// gets an undefined X, so its points are skipped.
        /// </summary>
        private void LoadRowPoints(PlotPoint[] rst, DataRow dr, DataSet ds)
        {
            // Every series reads X from column 0 of the row. The (int) unboxing throws
            // InvalidCastException when the value is not a boxed int, and that case is caught.
            for (int i = 0; i < rst.Length; i++)
            {
                try
                {
                    rst[i].X = (int)dr[0];
                }
                catch (InvalidCastException) { rst[i].X = Settings.AXI_UNDEF; continue; }
                object o = dr[rst[i].ColumnLabel];
                if (o is DBNull)
                {

                    // A null value leaves Y undefined and Hits unchanged from the previous row;
                    // such a point is skipped when painting.
                    rst[i].Y = Settings.AXI_UNDEF;
                }
                else
                {
                    rst[i].Y = (int)o;
                    // The hit count is read by the column name "HITS" here, while InitRowPoints
                    // reads it by position as the last column.
                    rst[i].Hits = (int)dr["HITS"];
                }
            }

        }
        /// <summary>
        /// Expects column 0 to hold X, the last column the hit count, and every column in between
        /// to be one series. For example, columns X, a, b and HITS give two points labelled a and
        /// b. Before returning, it scans all rows to find each series' hit range over its non-null
        /// values.
        /// </summary>
        private PlotPoint[] InitRowPoints(DataSet ds)
        {
            PlotPoint[] toret = new PlotPoint[ds.Tables[0].Columns.Count - 2];
            for (int i = 0; i < toret.Length; i++)
            {
                toret[i] = new PlotPoint();
            }

            for (int i = 1; i < ds.Tables[0].Columns.Count - 1; i++)
            {
                toret[i - 1].ColumnLabel = ds.Tables[0].Columns[i].ColumnName;
                toret[i - 1].SeriesLabel = ds.Tables[0].Columns[i].ColumnName;
            }

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                for (int i = 1; i < ds.Tables[0].Columns.Count - 1; i++)
                {
                    if (dr[i] is DBNull) continue;
                    int hits = (int)dr[ds.Tables[0].Columns.Count - 1];
                    // A value equal to AXI_UNDEF is treated as not yet set, so the first non-null
                    // row seeds both HitMin and HitMax.
                    if (toret[i - 1].HitMin == Settings.AXI_UNDEF || hits < toret[i - 1].HitMin)
                    {
                        toret[i - 1].HitMin = hits;
                    }
                    if (toret[i - 1].HitMax == Settings.AXI_UNDEF || hits > toret[i - 1].HitMax)
                    {
                        toret[i - 1].HitMax = hits;
                    }
                }
            }

            foreach (PlotPoint rp in toret)
            {
                // HitDif is used by adjustColor as the divisor for brightness; 0 there means full
                // brightness.
                rp.HitDif = Math.Abs(rp.HitMax - rp.HitMin);
            }

            return toret;


        }
        #endregion
	

	}

    /// <summary>
    /// Generates colors by stepping the hue 67 degrees per Next, starting from hue 155 with
    /// saturation and value 0.75. Because 67 and 360 share no factor, the hue sequence repeats only
    /// after 360 steps.
    /// </summary>
    class ColorTriangle
    {
        public HSVColor hsvc;
        private float R;
        private float G;
        private float B;
        public int r;
        public int g;
        public int b;


        public ColorTriangle()
        {
            hsvc = new HSVColor();
            hsvc.H = 155;
            hsvc.S = .75f;
            hsvc.V = .75f;
        }

        public void Next()
        {
            hsvc.H = (hsvc.H + 67) % 360;
            HSVConverter.HSVtoRGB(out R, out G, out B, hsvc.H, hsvc.S, hsvc.V);
            // The float RGB channels are truncated to int.
            r = (int)R; g = (int)G; b = (int)B;
        }

        /// <summary>
        /// Sets V to 0.2 and leaves it there, so every later Next call also produces darkened
        /// colors.
        /// </summary>
        public void DarkenLast(out int rr, out int gg, out int bb)
        {
            hsvc.V = .2f;
            HSVConverter.HSVtoRGB(out R, out G, out B, hsvc.H, hsvc.S, hsvc.V);
            rr = (int)R; gg = (int)G; bb = (int)B;
        }

    }

    /// <summary>
    /// Gives callers successive colors as int RGB triples, delegating to a single ColorTriangle.
    /// </summary>
    public class ColorLine
    {
        private ColorTriangle triangle;

        public ColorLine()
        {
            triangle = new ColorTriangle();
        }

        public void newColor(out int R, out int G, out int B)
        {
            triangle.Next();
            R = triangle.r; G = triangle.g; B = triangle.b;
        }

        public void DarkenLast(out int R, out int G, out int B)
        {
            triangle.DarkenLast(out R, out G, out B);
        }
    }
}
