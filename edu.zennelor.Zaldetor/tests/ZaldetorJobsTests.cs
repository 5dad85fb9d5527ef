/*
 * Checks ZaldetorJobs on the sample data: short jobs run at once and return a DataSet, a failing
 * short job throws and leaves its job row at status 4 with the error text, and a submitted job is
 * only queued for its owner.
 */
using System;
using System.Data;
using NUnit.Framework;
using edu.zennelor.Zaldetor.Jobs;
using edu.zennelor.Zaldetor.Util;

namespace edu.zennelor.Zaldetor.Tests
{
	[TestFixture]
	public class ZaldetorJobsTests
	{
		private const long USER = FilterPowerTests.USER;
		private ZaldetorJobs cj = new ZaldetorJobs();

		[Test]
		public void ShortJobReadsMyDBAndContext()
		{
			Assert.AreEqual(5, cj.SubmitShortJob(USER, "select * from mydb.stars", "MYDB", "test short", 0).Tables[0].Rows.Count);
			// Exactly one Galaxy row is brighter than r 17 with extinction_r above 0.275.
			DataSet ds = cj.SubmitShortJob(USER, "select objID from Galaxy where r < 17 and extinction_r > 0.275", "SKY", "test short", 0);
			Assert.AreEqual(1, ds.Tables[0].Rows.Count);
			Assert.AreEqual(1007L, ds.Tables[0].Rows[0][0]);
		}

		[Test]
		public void ShortJobErrorIsReportedAndRecorded()
		{
			string task = "test bad " + DateTime.Now.Ticks;
			try { cj.SubmitShortJob(USER, "select * from nosuchtable", "SKY", task, 0); Assert.Fail(); }
			catch (ZaldetorJobsException e) { StringAssert.Contains("Invalid object name 'nosuchtable'", e.Message); }
			Job j = cj.FindJob(USER, "taskname = '" + task + "'")[0];
			Assert.AreEqual(4, j.Status);
			StringAssert.Contains("nosuchtable", j.Message);
		}

		[Test]
		public void SubmittedJobIsQueued()
		{
			// A queued job keeps status 0, the host of the SKY context, the given estimate and its
			// target table, and its rewritten query carries FilterPower.INTO_IDENT.
			long id = cj.SubmitJob(USER, "select * into queued_copy from Galaxy", "SKY", "test queued", 500, 0);
			Job j = cj.FindJob(USER, "jobid = " + id)[0];
			Assert.AreEqual(0, j.Status);
			Assert.AreEqual("skyl", j.HostIP);
			Assert.AreEqual(500, j.Estimate);
			Assert.AreEqual("queued_copy", j.Created_Table);
			StringAssert.Contains(FilterPower.INTO_IDENT, j.ModifiedQuery);
			// Another account finding the same jobid gets nothing.
			Assert.AreEqual(0, cj.FindJob(FilterPowerTests.ADMIN, "jobid = " + id).Length);
		}
	}
}
