/*
 * Checks PlotInterface against ADMIN's stars table. PlotTable must return the address of a JPEG it
 * wrote, and that image must show the markers of exactly the requested series, counted by colour.
 * MakePlot must refuse a text column.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using NUnit.Framework;
using SoftwareFX.ChartFX.Lite;
using edu.zennelor.Zaldetor.Jobs;
using edu.zennelor.Zaldetor.Util;

namespace edu.zennelor.Zaldetor.Tests
{
    // Needs the SQL Server stand-in with the sample data: account 1759332931's MyDB holds
    // stars (id, ra, dec, mag, name).
    [TestFixture]
    public class PlotInterfaceTests
    {
        private const long WSID = 1759332931;

        // pixels within 60 of the colour in every channel (JPEG blurs them)
        private static int Count(Bitmap bm, Color c)
        {
            // Reads every pixel through GetPixel, 480,000 calls for an 800 by 600 image.
            int n = 0;
            for (int x = 0; x < bm.Width; x++)
                for (int y = 0; y < bm.Height; y++)
                {
                    Color p = bm.GetPixel(x, y);
                    if (Math.Abs(p.R - c.R) < 60 && Math.Abs(p.G - c.G) < 60 && Math.Abs(p.B - c.B) < 60) n++;
                }
            return n;
        }

        [Test]
        public void PlotTableWritesJpegOfTheColumns()
        {
            PlotInterface pi = new PlotInterface();
            // A fresh folder for each run, ending in "/" because the file name is appended to
            // pi.path by plain concatenation.
            pi.path = Path.Combine(Path.GetTempPath(), "plot" + Guid.NewGuid().ToString("N")) + "/";
            pi.url = "http://127.0.0.1/plots/";
            Directory.CreateDirectory(pi.path);
            PlotArgs args = new PlotArgs();
            args.Series = new string[] { "ra", "dec" };

            // The address is url plus <wsid>_<table>.jpg.
            Assert.AreEqual("http://127.0.0.1/plots/1759332931_stars.jpg", pi.PlotTable(WSID, "stars", args));
            Bitmap jpg = new Bitmap(pi.path + "1759332931_stars.jpg");
            Assert.AreEqual(new Size(800, 600), jpg.Size);
            // markers of both series, none of a third
            Assert.Greater(Count(jpg, Chart.SeriesColors[0]), 20);
            Assert.Greater(Count(jpg, Chart.SeriesColors[1]), 20);
            // Only two series were asked for, so no pixel may be near the third series colour.
            Assert.AreEqual(0, Count(jpg, Chart.SeriesColors[2]));
            Directory.Delete(pi.path, true);
        }

        [Test]
        public void MakePlotOfTextColumnFails()
        {
            DataSet ds = new MyDBJobs().PreviewTable(WSID, "stars", 500, "MYDB");
            PlotArgs args = new PlotArgs();
            args.Series = new string[] { "name" };
            // A text column can't be parsed as numbers, so plotting it must throw FormatException.
            Assert.Throws<FormatException>(delegate { new PlotInterface().MakePlot(ds, args); });
        }
    }
}
