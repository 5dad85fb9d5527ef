/*
 * Checks how the ZTest runner reports tests. It covers one test's status and message after Run,
 * how a thrown exception becomes that message, and a whole page run whose script output is
 * captured from an HttpResponse writing into a StringWriter. Loader's groups give one all-passing
 * group and one group whose first test fails.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Services.Protocols;
using System.Xml;
using NUnit.Framework;

namespace edu.zennelor.ZTestS.Tests
{
	[TestFixture]
	public class ZTestTests
	{
		/// <summary>
		/// A test whose Work throws the given exception, so Run's handling of each exception kind
		/// and of the cleanup delegate can be checked.
		/// </summary>
		private class Throws : ZTest
		{
			private Exception e;
			public Throws(Exception e_, ZCleanUp cleanUp) : base(null, cleanUp) { e = e_; }
			public override void Work() { throw e; }
		}

		private class Loader : ZTestLoader
		{
			public override bool IsInitialized() { return true; }
			public override void LoadGroups()
			{
				ZGroup pass = new ZGroup("pass"), fail = new ZGroup("fail");
				// With SimpleTest the last argument 3 passes and 4 fails, as
				// RunSetsStatusAndMessage shows, so "pass" holds two passing tests and "fail"
				// fails on "c" before "d" runs.
				pass.Tests = new ZTest[] { new SimpleTest(this, null, "a", "", 3), new SimpleTest(this, null, "b", "", 3) };
				fail.Tests = new ZTest[] { new SimpleTest(this, null, "c", "", 4), new SimpleTest(this, null, "d", "", 3) };
				groups = new ZGroup[] { pass, fail };
			}
			/// <summary>
			/// The groups run after the base load, so their script output goes into the response
			/// that the test reads back.
			/// </summary>
			public override void Page_Load(object sender, EventArgs e) { base.Page_Load(sender, e); RunGroups(); }
			public string Gid(int i) { return groups[i].ID; }
		}

		[Test]
		public void RunSetsStatusAndMessage()
		{
			ZTest t = new SimpleTest(null, null, "passing test", "", 3);
			t.Run();
			Assert.AreEqual("Passed", t.Status);
			Assert.IsNull(t.Message);

			t = new SimpleTest(null, null, "failing test", "", 4);
			t.Run();
			Assert.AreEqual("Failed", t.Status);
			StringAssert.StartsWith("System.Exception: 4 is != 3<br>", t.Message);

			// ZTestException and SoapException show their message only, made fit for a quoted script string
			bool cleaned = false;
			// The cleanup delegate throws as well; the assertions below need the test's own
			// message to survive that and the delegate to have run.
			t = new Throws(new ZTestException("it's \"x\"\\y\r\nz"), delegate { cleaned = true; throw new Exception("cleanup"); });
			t.Run();
			Assert.AreEqual("Failed", t.Status);
			// Worked escape: an apostrophe or double quote becomes \', a backslash becomes \\, and
			// \r\n becomes <br>.
			Assert.AreEqual("it\\'s \\'x\\'\\\\y<br>z", t.Message);
			Assert.IsTrue(cleaned);

			t = new Throws(new SoapException("no such table", XmlQualifiedName.Empty), null);
			t.Run();
			Assert.AreEqual("no such table", t.Message);
		}

		[Test, Timeout(10000)]
		public void RunGroupsEndsWithEachGroupsStatus()
		{
			Loader l = new Loader();
			StringWriter sw = new StringWriter();
			// ProcessRequest runs the whole page lifecycle synchronously; everything the page
			// writes ends up in sw.
			l.ProcessRequest(new HttpContext(new HttpRequest("Default.aspx", "http://127.0.0.1/ztest/Default.aspx", ""), new HttpResponse(sw)));
			string s = sw.ToString();
			// the failure shows at once; a passing group is reported only when its last test ends
			Assert.AreEqual(s.IndexOf("updateGlobal(\"" + l.Gid(0) + "\",\"Passed\")"), s.LastIndexOf("updateGlobal(\"" + l.Gid(0) + "\""));
			StringAssert.EndsWith("updateGlobal(\"" + l.Gid(1) + "\",\"Failed\");</script>\n", s);
		}
	}
}
