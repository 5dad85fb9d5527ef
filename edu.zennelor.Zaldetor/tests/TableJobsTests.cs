/*
 * Checks TableJobs' table listings, failed-table purge and CSV import against a live database,
 * using the ADMIN and USER account ids shared with FilterPowerTests. Pending and failed states are
 * forced by updating the jobs table directly after submission. Table names carry the current tick
 * count so that reruns do not collide.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using NUnit.Framework;
using edu.zennelor.Zaldetor.Jobs;
using edu.zennelor.Zaldetor.Util;

namespace edu.zennelor.Zaldetor.Tests
{
	[TestFixture]
	public class TableJobsTests
	{
		private const long ADMIN = FilterPowerTests.ADMIN, USER = FilterPowerTests.USER;
		private TableJobs tj = new TableJobs();
		private ZaldetorJobs cj = new ZaldetorJobs();

		[Test]
		public void PublishedTablesListed()
		{
			Assert.Contains("stars", tj.GetPublishedTablesList(ADMIN));
			// The admin account lists stars among published tables while the plain user gets none.
			Assert.AreEqual(0, tj.ListPublishedTables(USER).Length);
		}

		[Test]
		public void PendingAndFailedTablesUntilPurged()
		{
			string t = "t" + DateTime.Now.Ticks;
			long running = cj.SubmitJob(USER, "select * into " + t + "a from Galaxy", "SKY", "test pending", 500, 0);
			long failed = cj.SubmitJob(USER, "select * into " + t + "b from Galaxy", "SKY", "test failed", 500, 0);
			// Status 1 with a start time puts the first job in the pending list, and status 4 with
			// start and end times puts the second in the failed list.
			SqlFactory.nonselect_param("update jobs set status = 1, timestart = getdate() where jobid = @R" +
				"\r\nupdate jobs set status = 4, timestart = getdate(), timeend = getdate() where jobid = @F", new string[] { "@R", "@F" },
				new SqlDbType[] { SqlDbType.BigInt, SqlDbType.BigInt }, new int[] { 0, 0 }, new object[] { running, failed });
			Assert.Contains(t + "a", tj.GetPendingTablesList(USER));
			Assert.Contains(t + "b", tj.GetFailedTablesList(USER));
			tj.PurgeTable(USER, t + "b");
			Assert.IsFalse(tj.GetFailedTablesList(USER).Contains(t + "b"));
		}

		[Test]
		public void ImportedCsvLandsInMyDBWithIndex()
		{
			string t = "imp" + DateTime.Now.Ticks;
			string file = Path.GetTempFileName();
			// The leading # marks the header, and mag holds decimals for the mag > 1 filter; all
			// three rows pass it.
			File.WriteAllText(file, "#id,mag,name\n1,10.5,a\n2,11.25,b\n3,9.75,c\n");
			tj.ImportTable(USER, t, file);
			File.Delete(file);
			Assert.AreEqual(3, cj.SubmitShortJob(USER, "select * from mydb." + t + " where mag > 1", "MYDB", "test import", 0).Tables[0].Rows.Count);
			Assert.Contains(t, new MyDBJobs().Tables(USER));

			cj.SubmitShortJob(USER, "create index ix_" + t + " on " + t + " (mag)", "MYDB", "test index", 0);
			// ListIndices keys indexes by upper-cased column name, so column mag is looked up as
			// MAG.
			Assert.AreEqual("ix_" + t, tj.ListIndices(USER, t)["MAG"]);
		}
	}
}
