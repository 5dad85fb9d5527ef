using System;
using NUnit.Framework;

namespace edu.zennelor.ZTestS.Tests
{
	// not a fixture: listing the fixtures must not make one
	public abstract class NotAFixture
	{
		public NotAFixture() { }
	}

	[TestFixture]
	public class NUnitFactoryTests
	{
		[Test]
		public void FixturesOfATestDllBecomeGroups()
		{
			// this assembly is a test DLL: its fixtures become groups, its other types none
			ZGroup[] groups = NUnitFactory.NUnitDll2ZGroups(null, typeof(NUnitFactoryTests).Assembly.Location);
			Assert.AreEqual(2, groups.Length);
			ZGroup g = Array.Find(groups, delegate(ZGroup x) { return x.Title == "ZTestTests"; });
			Assert.AreEqual(new string[] { "RunSetsStatusAndMessage", "RunGroupsEndsWithEachGroupsStatus" },
				Array.ConvertAll(g.Tests, delegate(ZTest t) { return t.Title; }));

			g.Tests[0].Run();
			Assert.AreEqual("Passed", g.Tests[0].Status);
		}
	}
}
