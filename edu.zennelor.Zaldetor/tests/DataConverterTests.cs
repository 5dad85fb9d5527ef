/*
 * Pins DataConverter's row conversions: the CSV text written for a DataSet, and how rows map to
 * Job, Group and Server objects, including null and empty values.
 */
using System;
using System.Data;
using System.IO;
using NUnit.Framework;
using edu.zennelor.Zaldetor.Util;

namespace edu.zennelor.Zaldetor.Tests
{
	[TestFixture]
	public class DataConverterTests
	{
		[Test]
		public void CsvHasHeaderNullsAndHexBinary()
		{
			DataTable t = new DataTable("Table");
			t.Columns.Add("id", typeof(int));
			t.Columns.Add("name", typeof(string));
			t.Columns.Add("bin", typeof(byte[]));
			t.Rows.Add(1, "a", new byte[] { 0x0f, 0xa0 });
			// Both the empty string and the empty byte array are written as null.
			t.Rows.Add(2, "", new byte[0]);
			DataSet ds = new DataSet();
			ds.Tables.Add(t);
			StringWriter w = new StringWriter();
			DataConverter.dataSet2CSVwriter(ds, w);
			// The header is prefixed with "# ", bytes become upper-case hex (0x0f, 0xa0 gives
			// 0FA0), and the whole text must match exactly, trailing characters included.
			Assert.AreEqual("# id,name,bin\n1,a,0FA0\n2,null,null\n\n  ", w.ToString());
		}

		[Test]
		public void RowsBecomeJobsGroupsAndServers()
		{
			DataTable jobs = new DataTable();
			jobs.Columns.Add("JobID", typeof(long));
			jobs.Columns.Add("status", typeof(int));
			jobs.Columns.Add("created_table", typeof(string));
			jobs.Columns.Add("timeend", typeof(DateTime));
			// DBNull in timeend must come back as DateTime.MinValue.
			jobs.Rows.Add(7L, 5, "t1", DBNull.Value);
			Job j = DataConverter.dataTable2Job(jobs)[0];
			Assert.AreEqual(7, j.JobID);
			Assert.AreEqual(5, j.Status);
			Assert.AreEqual("t1", j.Created_Table);
			Assert.AreEqual(DateTime.MinValue, j.TimeEnd);

			DataSet groups = new DataSet();
			// ismember 1 maps to UserIsMember true and 0 to false.
			groups.Tables.Add("Table").Columns.Add("ismember", typeof(int));
			groups.Tables[0].Columns.Add("gid", typeof(long));
			groups.Tables[0].Rows.Add(1, 3L);
			groups.Tables[0].Rows.Add(0, 4L);
			Group[] g = DataConverter.dataSet2Group(groups);
			Assert.IsTrue(g[0].UserIsMember);
			Assert.IsFalse(g[1].UserIsMember);
			Assert.AreEqual(4, g[1].GID);

			DataSet servers = new DataSet();
			DataTable s = servers.Tables.Add("Table");
			// Column names map as password to Pass, usr to User, cat to Catalog and queue to
			// Queue.
			s.Columns.Add("password"); s.Columns.Add("usr"); s.Columns.Add("cat"); s.Columns.Add("queue", typeof(int));
			s.Rows.Add("pw", "u", "c", 500);
			Server sv = DataConverter.dataSet2Server(servers)[0];
			Assert.AreEqual("pw", sv.Pass);
			Assert.AreEqual("u", sv.User);
			Assert.AreEqual("c", sv.Catalog);
			Assert.AreEqual(500, sv.Queue);
		}
	}
}
