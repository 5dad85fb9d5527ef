/*
 * Drives the running site over HTTP with a small cookie-keeping client. The client fetches a page,
 * copies back its hidden fields, and posts a form, the way a browser does. The tests cover the
 * sign-in redirect, group creation, quick queries with each result type, job history filtering and
 * paging, and a raw SOAP call to TableJobs.asmx. Several tests also check a page's final address
 * after redirects.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using NUnit.Framework;

namespace edu.zennelor.Zaldetor.Tests
{
	/// <summary>
	/// The pages and web services over HTTP, as a browser with cookies uses them. The site must be
	/// running (site/start.sh) at the setting site_url.
	/// </summary>
	[TestFixture]
	public class SiteTests
	{
		/// <summary>
		/// Paths are appended to this with no separator, so the setting must end in "/".
		/// </summary>
		private static string site = ConfigurationManager.AppSettings["site_url"];

		/// <summary>
		/// One visitor: keeps the session cookie and the last page, whose hidden fields a form
		/// post sends back as a browser does.
		/// </summary>
		private class Browser
		{
			private CookieContainer jar = new CookieContainer();
			public string Url, Body, Disposition;

			public string Get(string path)
			{
				return Send(path, null);
			}

			/// <summary>
			/// The page is fetched first so its hidden fields can be posted back ahead of the given
			/// fields. fields alternates name and value, so an odd count throws on the last index.
			/// </summary>
			public string Submit(string path, params string[] fields)
			{
				Get(path);
				StringBuilder form = new StringBuilder();
				// Only inputs with a double-quoted type="hidden" are matched. Values are
				// HTML-decoded before being URL-encoded because the page writes them HTML-encoded.
				foreach (Match m in Regex.Matches(Body, "<input[^>]*type=\"hidden\"[^>]*>"))
				{
					string name = Regex.Match(m.Value, "name=\"([^\"]*)\"").Groups[1].Value;
					string value = Regex.Match(m.Value, "value=\"([^\"]*)\"").Groups[1].Value;
					form.Append(HttpUtility.UrlEncode(name) + "=" + HttpUtility.UrlEncode(HttpUtility.HtmlDecode(value)) + "&");
				}
				for (int i = 0; i < fields.Length; i += 2)
					form.Append(HttpUtility.UrlEncode(fields[i]) + "=" + HttpUtility.UrlEncode(fields[i + 1]) + "&");
				return Send(path, form.ToString());
			}

			public string Send(string path, string data)
			{
				HttpWebRequest req = (HttpWebRequest)WebRequest.Create(site + path);
				// The shared jar keeps the session cookie across every request from this Browser.
				req.CookieContainer = jar;
				if (data != null)
				{
					req.Method = "POST";
					req.ContentType = "application/x-www-form-urlencoded";
					byte[] b = Encoding.UTF8.GetBytes(data);
					using (Stream s = req.GetRequestStream()) s.Write(b, 0, b.Length);
				}
				// Error statuses throw WebException, and redirects are followed, so the fields
				// below describe the final page.
				using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
				using (StreamReader r = new StreamReader(res.GetResponseStream()))
				{
					// For example, an unsigned request for ViewJobs.aspx ends with Url at
					// /login.aspx?ReturnUrl=...
					Url = res.ResponseUri.PathAndQuery;
					Disposition = res.Headers["content-disposition"];
					return Body = r.ReadToEnd();
				}
			}

			public Browser SignIn(string user)
			{
				// The sample accounts sign in with password "x"; SignInRule shows "y" being
				// refused.
				Submit("login.aspx", "userBox", user, "passwordBox", "x", "signInButton", "Sign in");
				return this;
			}

			public void Query(string qry)
			{
				// Every quick query here runs with target MYDB.
				Submit("QuickQuery.aspx", "queryBox", qry, "targetBox", "MYDB", "goButton", "Run");
			}
		}

		[Test]
		public void SignInRule()
		{
			Browser b = new Browser();
			b.Get("ViewJobs.aspx?setSize=5");
			Assert.AreEqual("/login.aspx?ReturnUrl=%2fViewJobs.aspx%3fsetSize%3d5", b.Url);

			// Url starts with "/", which site already ends with, so it is cut off.
			b.Submit(b.Url.Substring(1), "userBox", "sampleuser", "passwordBox", "y", "signInButton", "Sign in");
			StringAssert.Contains("Wrong user id or password.", b.Body);
			b.Get("CreateGroup.aspx");
			StringAssert.StartsWith("/login.aspx", b.Url);

			// by email, back to the page asked for
			b.Submit("login.aspx?ReturnUrl=%2fViewJobs.aspx%3fsetSize%3d5", "userBox", "user@example.org", "passwordBox", "x", "signInButton", "Sign in");
			Assert.AreEqual("/ViewJobs.aspx?setSize=5", b.Url);
			b.Get("groups.aspx");
			StringAssert.Contains("<td>samplegroup</td>", b.Body);
		}

		[Test]
		public void CreateGroupNeedsThreeCharactersThenListsIt()
		{
			Browser b = new Browser().SignIn("sampleuser");
			// A two-character name must be refused.
			b.Submit("CreateGroup.aspx", "nameBox", "ab", "description", "long enough", "button", "Create");
			StringAssert.Contains("Please fill out all fields", b.Body);

			string name = "site" + DateTime.Now.Ticks;
			b.Submit("CreateGroup.aspx", "nameBox", name, "description", "made by SiteTests", "button", "Create");
			StringAssert.StartsWith("/groups.aspx?lmessage=", b.Url);
			// &#39; is the HTML-encoded apostrophe around the group name.
			StringAssert.Contains("New group created called &#39;" + name + "&#39;", b.Body);
			StringAssert.Contains("<td>" + name + "</td><td>made by SiteTests</td><td>sampleuser</td><td>yes</td>", b.Body);
		}

		[Test]
		public void QuickQueryResultsInEveryType()
		{
			Browser b = new Browser().SignIn("sampleadmin");
			b.Query("select * from mydb.stars where id < 4");
			Assert.AreEqual("/VODataCleaning.aspx", b.Url);
			StringAssert.Contains("3 row(s)", b.Body);
			StringAssert.Contains("star3", b.Body);

			b.Get("VODataCleaning.aspx?type=CSV&save=true");
			StringAssert.StartsWith("attachment; filename=MyResult_", b.Disposition);
			StringAssert.EndsWith(".csv", b.Disposition);
			// Header plus 3 rows makes 4 lines.
			Assert.AreEqual(4, b.Body.Trim().Split('\n').Length, b.Body);
			StringAssert.Contains("star2", b.Body);

			b.Get("VODataCleaning.aspx?type=VOTABLE");
			StringAssert.StartsWith("<?xml", b.Body);
			StringAssert.Contains("VOTABLE", b.Body);
			StringAssert.DoesNotContain("<html>", b.Body);

			b.Query("select * from mydb.nosuchtable");
			Assert.AreEqual("/QuickQuery.aspx", b.Url);
			// The error is read from the lmessage paragraph, which may span lines.
			StringAssert.Contains("nosuchtable", Regex.Match(b.Body, "<p id=\"lmessage\">(.*?)</p>", RegexOptions.Singleline).Groups[1].Value);

			// statements without a result set: no table, a table without columns
			string t = "t" + DateTime.Now.Ticks;
			b.Query("select * into mydb." + t + " from mydb.stars");
			StringAssert.Contains("0 row(s)", b.Body);
			b.Query("create table mydb." + t + "b (a int)");
			StringAssert.Contains("0 row(s)", b.Body);
		}

		[Test]
		public void JobHistoryFiltersAndPages()
		{
			Browser b = new Browser().SignIn("sampleuser");
			b.Query("select * from mydb.nosuchtable");
			b.Query("select count(*) from mydb.nosuchtable2");
			b.Submit("ViewJobs.aspx", "statusDdl", "Failed", "targetDdl", "ANY", "sinceDdl", "All",
				"nameBox", "", "filterButton", "Filter");
			StringAssert.Contains("select count(*) from mydb.nosu<", b.Body); // the query, cut to 30 characters
			StringAssert.Contains(">Failed</font>", b.Body);
			StringAssert.DoesNotContain(">Finished</font>", b.Body);

			// With setSize=1 each page lists one job, and position=1 is the next page, which must
			// show a different id.
			string first = JobIds(b.Get("ViewJobs.aspx?setSize=1"))[0];
			Assert.AreEqual(1, JobIds(b.Body).Count);
			StringAssert.Contains("href=\"ViewJobs.aspx?position=1&amp;setSize=1\"", b.Body);
			string second = JobIds(b.Get("ViewJobs.aspx?position=1&setSize=1"))[0];
			Assert.AreNotEqual(first, second);

			// a job submitted ten days ago is listed since All, not since This Week
			string name = "old" + DateTime.Now.Ticks;
			// A failed job dated ten days back, inserted straight into the table with visibility
			// 0.
			Util.SqlFactory.nonselect_param("insert into jobs (webservicesid, target, status, hostip, outputtype, taskname, timesubmit, vtimesubmit, visibility) " +
				"values (@WSID, 'MYDB', 4, 'mydbq', 'QUERY', @NAME, @T, @T, 0)", new string[] { "@WSID", "@NAME", "@T" },
				new System.Data.SqlDbType[] { System.Data.SqlDbType.BigInt, System.Data.SqlDbType.VarChar, System.Data.SqlDbType.DateTime },
				new int[] { 8, 50, 8 }, new object[] { FilterPowerTests.USER, name, DateTime.Now.AddDays(-10) });
			b.Submit("ViewJobs.aspx", "statusDdl", "ANY", "targetDdl", "ANY", "sinceDdl", "All", "nameBox", name, "filterButton", "Filter");
			Assert.AreEqual(1, JobIds(b.Body).Count);
			// The This Week option's value is read from the page and decoded, so the test needn't
			// know how the site computes it.
			string week = HttpUtility.HtmlDecode(Regex.Match(b.Body, "<option value=\"([^\"]*)\">This Week</option>").Groups[1].Value);
			b.Submit("ViewJobs.aspx", "statusDdl", "ANY", "targetDdl", "ANY", "sinceDdl", week, "nameBox", name, "filterButton", "Filter");
			Assert.AreEqual(0, JobIds(b.Body).Count);
		}

		/// <summary>
		/// The job ids in the grid: the first cell of each data row.
		/// </summary>
		private static List<string> JobIds(string page)
		{
			List<string> ids = new List<string>();
			// Only rows whose first cell is all digits count, so header rows are skipped.
			foreach (Match m in Regex.Matches(page, "<tr[^>]*>\\s*<td[^>]*>(\\d+)</td>"))
				ids.Add(m.Groups[1].Value);
			return ids;
		}

		[Test]
		public void TableJobsAnswersOverSoap()
		{
			// (?i) makes the element name match in any letter case.
			StringAssert.IsMatch("(?i)<outputtype>CSV</outputtype>", Soap("ListQuickOutputTypes", ""));
			StringAssert.Contains("<string>stars</string>", Soap("MyDBTables", "<wsid>1759332931</wsid>"));
		}

		/// <summary>
		/// A hand-built SOAP 1.1 request; args is placed into the body as raw XML with no escaping,
		/// and the SOAPAction is the service namespace followed by the method.
		/// </summary>
		private static string Soap(string method, string args)
		{
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(site + "TableJobs.asmx");
			req.Method = "POST";
			req.ContentType = "text/xml; charset=utf-8";
			req.Headers.Add("SOAPAction", "\"Jobs.Zaldetor.zennelor.edu/" + method + "\"");
			byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
				"<soap:Body><" + method + " xmlns=\"Jobs.Zaldetor.zennelor.edu\">" + args + "</" + method + "></soap:Body></soap:Envelope>");
			using (Stream s = req.GetRequestStream()) s.Write(body, 0, body.Length);
			using (WebResponse res = req.GetResponse())
			using (StreamReader r = new StreamReader(res.GetResponseStream()))
				return r.ReadToEnd();
		}
	}
}
