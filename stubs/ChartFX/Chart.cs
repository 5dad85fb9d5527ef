// Stand-in for the ChartFX Lite charting component (SoftwareFX.ChartFX.Lite), which no package
// registry serves. It holds only what edu.zennelor.Zaldetor.Util.PlotInterface calls: values are
// opened, set per series and point, closed, and Paint draws them with System.Drawing as a scatter
// plot (point number across, value up) with axes and, when SerLegBox is set, a legend.
// Chart is not a WinForms Control (a Control needs an X display).
using System;
using System.Drawing;

namespace SoftwareFX.ChartFX.Lite
{
    public enum COD { Values }

    public enum Gallery { Scatter }

    public class Base
    {
        public enum PaintFlags { }
    }

    public class Chart : Base
    {
        const int MARKER = 5;
        public static readonly Color[] SeriesColors = { Color.Blue, Color.Red, Color.Green, Color.Orange, Color.Purple, Color.Teal };

        public Point Location;
        public Size Size;
        public int TabIndex;
        public Gallery Gallery;
        public bool SerLegBox;
        public double[,] Value = new double[0, 0];

        public void OpenData(COD cod, int series, int points)
        {
            Value = new double[series, points];
        }

        public void CloseData(COD cod)
        {
        }

        public void Paint(Graphics g, Rectangle r, Base.PaintFlags flags)
        {
            int series = Value.GetLength(0), points = Value.GetLength(1);
            double min = 0, max = 0;
            for (int s = 0; s < series; s++)
                for (int p = 0; p < points; p++)
                {
                    if ((s == 0 && p == 0) || Value[s, p] < min) min = Value[s, p];
                    if ((s == 0 && p == 0) || Value[s, p] > max) max = Value[s, p];
                }
            if (max == min) { max += 1; min -= 1; }

            Font font = new Font(FontFamily.GenericSansSerif, 8);
            Rectangle plot = new Rectangle(r.X + 60, r.Y + 20, r.Width - (SerLegBox ? 180 : 80), r.Height - 50);

            // axes, with the value range and the point count at their ends
            g.DrawLine(Pens.Black, plot.Left, plot.Top, plot.Left, plot.Bottom);
            g.DrawLine(Pens.Black, plot.Left, plot.Bottom, plot.Right, plot.Bottom);
            g.DrawString(max.ToString("G4"), font, Brushes.Black, r.X + 2, plot.Top - 6);
            g.DrawString(min.ToString("G4"), font, Brushes.Black, r.X + 2, plot.Bottom - 6);
            g.DrawString("0", font, Brushes.Black, plot.Left - 3, plot.Bottom + 4);
            g.DrawString(Math.Max(points - 1, 0).ToString(), font, Brushes.Black, plot.Right - 10, plot.Bottom + 4);

            for (int s = 0; s < series; s++)
            {
                Brush b = new SolidBrush(SeriesColors[s % SeriesColors.Length]);
                for (int p = 0; p < points; p++)
                {
                    float x = plot.Left + (points > 1 ? plot.Width * p / (float)(points - 1) : plot.Width / 2f);
                    float y = plot.Bottom - (float)((Value[s, p] - min) / (max - min) * plot.Height);
                    g.FillRectangle(b, x - MARKER / 2f, y - MARKER / 2f, MARKER, MARKER);
                }
                if (SerLegBox)
                {
                    int ly = plot.Top + 16 * s;
                    g.FillRectangle(b, plot.Right + 20, ly + 2, 10, 10);
                    g.DrawString("Series " + (s + 1), font, Brushes.Black, plot.Right + 34, ly);
                }
            }
            if (SerLegBox && series > 0)
            {
                g.DrawRectangle(Pens.Black, plot.Right + 14, plot.Top - 4, 90, 16 * series + 6);
            }
        }
    }
}
