using System;
using System.Data;
using System.Drawing;
using System.Text.RegularExpressions;
using NUnit.Framework;
using edu.zennelor.QueryStats;

namespace edu.zennelor.Zaldetor.Tests
{
	[TestFixture]
	public class PlanMakerTests
	{
		// a join (own cost 12.5 - 4 - 3.5 = 5) over a scan and a seek
		private static DataTable ThreeNodePlan()
		{
			DataTable dt = new DataTable();
			dt.Columns.Add("NodeId", typeof(int));
			dt.Columns.Add("Parent", typeof(int));
			dt.Columns.Add("StmtText", typeof(string));
			dt.Columns.Add("LogicalOp", typeof(string));
			dt.Columns.Add("PhysicalOp", typeof(string));
			dt.Columns.Add("Argument", typeof(string));
			dt.Columns.Add("EstimateCPU", typeof(float));
			dt.Columns.Add("EstimateIO", typeof(float));
			dt.Columns.Add("TotalSubtreeCost", typeof(double));
			dt.Rows.Add(1, 0, "select * from MyDB_7.dbo.a.x join b on b.id = a.id", "Inner Join", "Nested Loops", "", 0.5f, 0f, 12.5);
			dt.Rows.Add(2, 1, "  |--Clustered Index Scan(OBJECT:([MyDB_7].[dbo].[a].[pk_a]))", "Clustered Index Scan", "Clustered Index Scan", "OBJECT:([MyDB_7].[dbo].[a].[pk_a])", 1f, 3f, 4.0);
			dt.Rows.Add(3, 1, "  |--Index Seek(OBJECT:([Cat].[dbo].[b].[ix_b]), SEEK:([b].[id]=[a].[id]))", "Index Seek", "Index Seek", "OBJECT:([Cat].[dbo].[b].[ix_b]), SEEK:([b].[id]=[a].[id])", 1f, 2.5f, 3.5);
			return dt;
		}

		private static void Html()
		{
			AppDomain.CurrentDomain.SetData("html", new PlanMaker(ThreeNodePlan()).GetHtml("plan.aspx", null));
		}

		[Test]
		public void ThreeNodePlanGivesOneImageAndItsMap()
		{
			PlanMaker pm = new PlanMaker(ThreeNodePlan());
			Assert.AreEqual(1, pm.PlanCount);

			// two columns (root, children) by two rows (first child beside the root, second below it)
			Bitmap png = new Bitmap(pm.WritePlanImage(0));
			Assert.AreEqual(2*150 + 10 + 10 - 30, png.Width);
			Assert.AreEqual(2*70 - 20 + 10 + 10, png.Height);
			// the root's own cost 5 draws it yellow (Low); the scan's 4 green (Very Low)
			Assert.AreEqual(Color.Yellow.ToArgb(), png.GetPixel(10 + 60 - 1, 10 + 4 - 1).ToArgb());
			Assert.AreEqual(Color.Green.ToArgb(), png.GetPixel(160 + 60 - 1, 10 + 4 - 1).ToArgb());

			// GetHtml's HttpUtility makes Mono read settings the web's way for the rest of the
			// domain (no appSettings outside a site), so it runs in a domain of its own
			AppDomain d = AppDomain.CreateDomain("GetHtml", null, AppDomain.CurrentDomain.SetupInformation);
			d.DoCallBack(Html);
			string html = (string) d.GetData("html");
			AppDomain.Unload(d);
			Assert.AreEqual(3, Regex.Matches(html, "<area coords=").Count);
			StringAssert.Contains("<area coords=\"10,10,130,60\"", html);
			StringAssert.Contains("<area coords=\"160,10,280,60\"", html);
			StringAssert.Contains("<area coords=\"160,80,280,130\"", html);
			StringAssert.Contains("Estimated Costs:", html);
			StringAssert.Contains("&nbsp;High&nbsp;", html);
			StringAssert.Contains("id=\"qs_node_3\"", html);
			// the seek's title comes from its SEEK argument; four-part names lose their first three parts
			StringAssert.Contains("<th>SqlEstimate</th><td>b.id = a.id</td>", html);
			StringAssert.Contains("from MyDB.x join", html);
		}
	}
}
