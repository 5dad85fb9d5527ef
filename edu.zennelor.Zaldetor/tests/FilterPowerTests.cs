/*
 * Checks FilterPower.QueryToQueries against the sample data: how MyDB, catalog and group table
 * names are rewritten to full paths, how SELECT INTO is carried in a trailing comment, and which
 * statements are refused.
 */
using System;
using NUnit.Framework;
using edu.zennelor.Zaldetor.Util;

namespace edu.zennelor.Zaldetor.Tests
{
	/// <summary>
	/// Query rewriting against the sample data (SQL Server stand-in on 127.0.0.1,1433).
	/// </summary>
	[TestFixture]
	public class FilterPowerTests
	{
		public const long ADMIN = 1759332931, USER = 693718806;

		private static string Rewrite(long wsid, string target, string qry)
		{
			int queue;
			// The MyDB context is built as localhost.MyDB_<wsid>.dbo, which the expected strings
			// below repeat; the queue count is ignored.
			return FilterPower.QueryToQueries(wsid, "localhost.MyDB_" + wsid + ".dbo", target, 0, qry, out queue);
		}

		[Test]
		public void MyDBContextAndGroupTablesResolve()
		{
			// mydb. is replaced by the caller's context and the trailing -- comment is dropped.
			Assert.AreEqual("select * from localhost.MyDB_693718806.dbo.stars", Rewrite(USER, "MYDB", "select * from mydb.stars -- mine"));
			Assert.AreEqual("select * from [localhost].[SkyData].dbo.Galaxy", Rewrite(USER, "MYDB", "select * from SKY.Galaxy"));
			// group.owner.table resolves to the owner's MyDB, here ADMIN's, in bracketed form.
			Assert.AreEqual("select * from [localhost].[MyDB_1759332931].[dbo].[stars]", Rewrite(USER, "MYDB", "select * from samplegroup.sampleadmin.stars"));
			// a line that only starts with "go" is no batch separator
			Assert.AreEqual("select id,\ngoodness from localhost.MyDB_693718806.dbo.stars", Rewrite(USER, "MYDB", "select id,\ngoodness from mydb.stars"));
		}

		[Test]
		public void SelectIntoBecomesIntoComment()
		{
			string q = Rewrite(USER, "SKY", "select ra into mycopy from Galaxy");
			// The INTO clause is cut out, leaving two spaces, and its target is appended as a
			// comment after INTO_IDENT. GetSelectIntoTable reads it back without the server
			// prefix.
			Assert.AreEqual("select ra  from Galaxy/*" + FilterPower.INTO_IDENT + ":localhost.MyDB_693718806.dbo.mycopy*/", q);
			Assert.AreEqual("MyDB_693718806.dbo.mycopy", FilterPower.GetSelectIntoTable(q));
		}

		[Test]
		public void PublishedTableDropAndDirectMyDBRefused()
		{
			try { Rewrite(ADMIN, "MYDB", "drop table stars"); Assert.Fail(); }
			catch (Exception e) { StringAssert.Contains("stars is published", e.Message); }
			// Naming another account's MyDB directly must throw ZaldetorJobsException.
			Assert.Throws<ZaldetorJobsException>(delegate { Rewrite(USER, "MYDB", "select * from MyDB_1759332931.dbo.stars"); });
		}
	}
}
