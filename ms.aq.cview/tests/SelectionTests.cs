/*
 * Checks SelectionSets, QueryInfoManager and PrefixDecoder without a database. Prefixes follow the
 * plot type, a pane letter and a number: p1r holds the range and p1sN series N, while p1c1 is a
 * pane whose hierarchies expand.
 */
using NUnit.Framework;
using ms.aq.cview.query;
using ms.aq.cview.util;

namespace ms.aq.cview.tests
{
	[TestFixture]
	public class SelectionTests
	{
		[Test]
		public void SelectionSetsKeepAxesUntilThePlotTypeChanges()
		{
			SelectionSets ss = new SelectionSets();
			ss.PlotType = "p1";
			ss.AddSelection("p1r", "[ra]");
			ss.AddSelection("p1s1", "[dec]");
			ss.AddSelection("p1s2", "[mag]");
			// A collection fetched for a prefix never added is not kept by the set, so [id] is not
			// counted and only ra, dec and mag make three tokens.
			ss.GetCollection("p1s9").Add("[id]");
			Assert.AreEqual(3, ss.GetAllTokens().Count);

			// __EVERYTHING__ empties the prefix but keeps it listed, hence p1s1 and p1s2 remain
			// while p1s9 never appears.
			ss.RemoveSelection("p1s2", "__EVERYTHING__");
			Assert.AreEqual(0, ss.GetCollection("p1s2").Count);
			Assert.AreEqual(2, ss.GetPrefixes("p1s").Count);
			// Removing a value the prefix does not hold leaves it unchanged.
			ss.RemoveSelection("p1s1", "[ra]");
			Assert.AreEqual("[dec]", ss.GetCollection("p1s1")[0]);

			// Setting the same plot type keeps the selections; a different one clears them.
			ss.PlotType = "p1";
			Assert.AreEqual(2, ss.GetAllTokens().Count);
			ss.PlotType = "p2";
			Assert.AreEqual(0, ss.GetAllTokens().Count);
		}

		[Test]
		public void QueryInfoManagerMapsTheAxesToTheTable()
		{
			SelectionSets ss = new SelectionSets();
			ss.PlotType = "p1";
			ss.AddSelection("p1r", "[ra]");
			ss.AddSelection("p1s1", "[dec]");
			System.Collections.Hashtable hierarchies = new System.Collections.Hashtable(), dimensions = new System.Collections.Hashtable();
			// With empty hierarchy and dimension tables the named table is the only FROM table.
			QueryInfoManager qim = new QueryInfoManager(ref hierarchies, ref dimensions, ref ss, "stars", null);
			Assert.AreEqual(1, qim.GetDistinctTables().Count);
			Assert.AreEqual("stars", ((FromTable)qim.GetDistinctTables()[0]).Table);
		}

		[Test]
		public void PrefixDecoderReadsPlotTypeSeriesAndPanes()
		{
			// p1s12 decodes to plot type p1 and series 12; series panes are selectable but not
			// expanded, and the c pane is the other way round.
			PrefixDecoder s = new PrefixDecoder("p1s12");
			Assert.AreEqual("p1", s.PType);
			Assert.AreEqual(12, s.SeriesNum);
			Assert.AreEqual(12, PrefixDecoder.SeriesNumFromPrefix("p1s12"));
			Assert.IsFalse(s.ShouldExpandHierarchy);
			Assert.IsTrue(s.HierarchiesAreSelectable);

			PrefixDecoder c = new PrefixDecoder("p1c1");
			Assert.IsTrue(c.ShouldExpandHierarchy);
			Assert.IsFalse(c.HierarchiesAreSelectable);
			// SeriesNum throws on a prefix that names no series.
			Assert.AreEqual("This is not a series.", Assert.Throws<System.Exception>(delegate { int n = c.SeriesNum; }).Message);

			Assert.IsTrue(new PrefixDecoder(PrefixDecoder.BuildP2Prefix(P2PrefixType.Constraint, 1)).ShouldExpandHierarchy);
			Assert.AreEqual("p2_2_", PrefixDecoder.BuildP2Prefix(P2PrefixType.Container, 2));
			Assert.AreEqual("unknown plot type", Assert.Throws<System.Exception>(delegate { bool b = new PrefixDecoder("p3s1").ShouldExpandHierarchy; }).Message);
		}
	}
}
