/*
 * Runs the preview's plot path in process on the stars table of one sample account. BuildMinMax
 * gives the extremes, Plotter turns them into rounded axis bounds, BuildDataQuery bins every row
 * and DrawPoints draws the bins and reports the series legend. The other tests check the HTML
 * escaping of the plot summary, balanced div tags in the hierarchy HTML, and a WebColor brightness
 * change.
 */
using System.Data;
using System.Text.RegularExpressions;
using NUnit.Framework;
using ms.aq.cview.draw;
using ms.aq.cview.query;
using ms.aq.cview.util;

namespace ms.aq.cview.tests
{
	/// <summary>
	/// preview.aspx's doplot path in process. Needs the SQL Server stand-in with the sample data:
	/// account 1759332931's MyDB holds stars (ra 55.79..333.89, dec -78.03..59.21, ten rows).
	/// </summary>
	[TestFixture]
	public class PreviewPathTests
	{
		[Test]
		public void MinMaxThenBinnedQueryDrawEveryRowOnRoundedAxes()
		{
			SelectionSets ss = new SelectionSets();
			ss.PlotType = "p1";
			ss.AddSelection("p1r", "[ra]");
			ss.AddSelection("p1s1", "[dec]");
			table_cube_interface tci = new table_cube_interface(1759332931);
			tci.TableName = "stars";
			table_query_monkey tqm = new table_query_monkey(tci);

			DataSet minMax = tci.ExecuteQuery(tqm.BuildMinMax(ref ss));
			// CNT counts all ten rows of the table.
			Assert.AreEqual(10, System.Convert.ToInt32(minMax.Tables[0].Rows[0]["CNT"]));
			Plotter c = new Plotter(minMax, ss, 320, 200, 25, 25, 60, 80, 15, 10, 5, 5, 1);
			// steps of 20 and 10 from multiples of them below the minimum up past the maximum
			Assert.AreEqual("40 340 300", c.XMin + " " + c.XMax + " " + c.XDif);
			// dec -78.03..59.21 gives -80..60, a span of 140, as ra 55.79..333.89 gives 40..340, a
			// span of 300.
			Assert.AreEqual("-80 60 140", c.YMin + " " + c.YMax + " " + c.YDif);

			// A plot area of 215 by 115 with block size 1 makes every pixel its own bin, and all
			// ten rows come back drawn.
			DataSet binned = tci.ExecuteQuery(tqm.BuildDataQuery(ref ss, 215, 115,
				c.XMin, c.XMax, c.XDif, c.YMin, c.YMax, c.YDif, 1));
			// The columns are XDIM_ plus the x column, YDIM_ plus the y column and series number,
			// then HITS.
			Assert.AreEqual("XDIM_ra YDIM_dec_1 HITS", string.Join(" ", new string[] {
				binned.Tables[0].Columns[0].ColumnName, binned.Tables[0].Columns[1].ColumnName, binned.Tables[0].Columns[2].ColumnName }));
			Serie[] legend;
			Assert.AreEqual(10, c.DrawPoints(binned, out legend));
			Assert.AreEqual("YDIM_dec_1", legend[0].Name);
			Assert.AreEqual(10, legend[0].SCount);

			// the series' selection cleared, its prefix kept
			ss.RemoveSelection("p1s1", "__EVERYTHING__");
			// The kept prefix adds no SELECT block, so the builder throws after its loop.
			Assert.AreEqual("Cannot plot, no series added", Assert.Throws<System.Exception>(delegate {
				tqm.BuildDataQuery(ref ss, 215, 115, c.XMin, c.XMax, c.XDif, c.YMin, c.YMax, c.YDif, 1); }).Message);
		}

		[Test]
		public void PlotSummaryAndHierarchyHtmlAreWellFormed()
		{
			SelectionSets ss = new SelectionSets();
			ss.PlotType = "p1";
			ss.AddSelection("p1r", "[ra]");
			ss.AddSelection("p1s1", "[r<g]");
			table_cube_interface tci = new table_cube_interface(1759332931);
			tci.TableName = "stars";
			bool canPlot;
			// The selected column name r<g is HTML-escaped in the summary cell.
			StringAssert.Contains("<td>r&lt;g</td>", PInfoFactory.SS2HTML(tci, ss, null, -1, -1, -1, out canPlot));

			VDimension mag = tci.GetDimensions()[3];
			string html = html_factory.GetHierarchyHTML(tci, "p1c1", new VHierarchy(mag.Name, mag, "stars", VHType.DEEP));
			Assert.AreEqual(Regex.Matches(html, "<div").Count, Regex.Matches(html, "</div>").Count);
		}

		[Test]
		public void GreyWebColorKeepsItsBrightness()
		{
			WebColor grey = new WebColor(128, 128, 128);
			grey.setV(0.5f);
			// V of 0.5 on mid grey gives 127 per channel, written 7f.
			Assert.AreEqual("7f7f7f", grey.ToString());
		}
	}
}
