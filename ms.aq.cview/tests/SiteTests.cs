/*
 * Drives the cview pages over HTTP as a browser would, with one cookie jar carrying the session
 * between requests. SignedIn answers the login redirect by posting the form back with its hidden
 * fields, and the site then returns to the page first asked for. Preview sets the range and series
 * through preview.aspx, after which plotstream.aspx serves the image, so the calls in each test
 * depend on their order. Send records where redirects ended in url, which both the sign-in and the
 * assertions read.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using NUnit.Framework;

namespace ms.aq.cview.tests
{
	/// <summary>
	/// The pages under /cview/ as a browser with cookies uses them. The site must be running
	/// (site/start.sh) at the setting site_url, with the SQL Server stand-in and its sample data.
	/// </summary>
	[TestFixture]
	public class SiteTests
	{
		/// <summary>
		/// Paths are appended without a leading slash, so site_url must end in one.
		/// </summary>
		private static string site = System.Configuration.ConfigurationManager.AppSettings["site_url"];
		private CookieContainer jar = new CookieContainer();
		private string url;

		private byte[] Send(string path, string form)
		{
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(site + path);
			// The shared jar carries the sign-in and session cookies to every later request.
			req.CookieContainer = jar;
			if (form != null)
			{
				req.Method = "POST";
				req.ContentType = "application/x-www-form-urlencoded";
				byte[] b = Encoding.UTF8.GetBytes(form);
				using (Stream s = req.GetRequestStream()) s.Write(b, 0, b.Length);
			}
			using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
			using (MemoryStream m = new MemoryStream())
			{
				// Records where redirects ended, e.g. the login page with its ReturnUrl.
				url = res.ResponseUri.PathAndQuery;
				res.GetResponseStream().CopyTo(m);
				return m.ToArray();
			}
		}

		private string Get(string path)
		{
			return Encoding.UTF8.GetString(Send(path, null));
		}

		/// <summary>The sign-in page the site sends a new visitor to, then back to the page asked for.</summary>
		private string SignedIn(string path)
		{
			string page = Get(path);
			StringBuilder form = new StringBuilder("userBox=sampleadmin&passwordBox=x&signInButton=Sign+in");
			// Every hidden input is posted back, HTML-decoded and then escaped for the form body.
			foreach (Match m in Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
				form.Append("&" + m.Groups[1].Value + "=" + Uri.EscapeDataString(WebUtility.HtmlDecode(m.Groups[2].Value)));
			// url is the login page; its leading slash is dropped because site already ends in
			// one.
			return Encoding.UTF8.GetString(Send(url.Substring(1), form.ToString()));
		}

		private string Preview(string args)
		{
			string xml = Get("cview/preview.aspx?ptype=p1&agg=Count&" + args);
			// Returns the status text and the decoded error joined by a space, so a success with
			// no error reads "1 ".
			return Regex.Match(xml, "<status>(.*)</status>").Groups[1].Value + " " +
				WebUtility.HtmlDecode(Regex.Match(xml, "<error>(.*)</error>").Groups[1].Value);
		}

		[Test]
		public void ChooseTableColumnsAndPlot()
		{
			StringAssert.Contains("src=\"load_members.aspx?loadptype=1&amp;type=p1&amp;atab=stars\"",
				SignedIn("cview/Default.aspx?tableName=stars"));
			Assert.AreEqual("/cview/Default.aspx?tableName=stars", url);
			string range = Get("cview/load_members.aspx?loadptype=1&type=p1&atab=stars");
			StringAssert.Contains("onload=\"window.parent.ptm.SetPlotType();", range);
			StringAssert.Contains("id=\"p1rs_[ra]\"", range);
			StringAssert.Contains("id=\"p1s1s_[dec]\"", Get("cview/load_members.aspx?loadseries=1&prefix=p1s1"));
			StringAssert.Contains("id=\"p1s1s_[ra].[ra]\"", Get("cview/load_members.aspx?uid=%5Bra%5D&prefix=p1s1"));

			// Status 1 means the selection was taken; plotting before any series gives status 3
			// with the error in a pre block.
			Assert.AreEqual("1 ", Preview("targ=p1r&rval=__EVERYTHING__&val=%5Bra%5D"));
			Assert.AreEqual("3 <pre>Cannot plot, no series added</pre>", Preview("doplot=true&rez=1"));
			Assert.AreEqual("1 ", Preview("targ=p1s1&rval=__EVERYTHING__&val=%5Bdec%5D"));
			StringAssert.Contains("Plot Summary", Get("cview/preview.aspx?ptype=p1&agg=Count&doplot=true&rez=1"));

			byte[] image = Send("cview/plotstream.aspx", null);
			// A second fetch returns the same bytes as the first.
			Assert.AreEqual(image, Send("cview/plotstream.aspx", null)); // a reload
			Bitmap png = new Bitmap(new MemoryStream(image));
			int points = 0;
			for (int x = 0; x < png.Width; x++)
				for (int y = 0; y < png.Height; y++)
				{
					Color p = png.GetPixel(x, y);
					// Any pixel whose channels differ counts as a point, and the ten star rows
					// give ten.
					if (p.R != p.G || p.G != p.B) points++;
				}
			Assert.AreEqual(10, points);
		}

		[Test]
		public void UnknownPlotTypeFails()
		{
			// A fresh jar has no session, so the first request ends on the login page.
			jar = new CookieContainer();
			Get("cview/load_members.aspx?loadptype=1&type=p1&atab=stars");
			StringAssert.StartsWith("/login.aspx?ReturnUrl=", url);
			SignedIn("cview/Default.aspx");
			// An unknown plot type fails the request with an HTTP error whose body names the type,
			// HTML-encoded.
			WebException e = Assert.Throws<WebException>(delegate { Get("cview/load_members.aspx?loadptype=1&type=p9&atab=stars"); });
			using (StreamReader r = new StreamReader(e.Response.GetResponseStream()))
				StringAssert.Contains("Unknown plot type &#39;p9&#39;", r.ReadToEnd());
		}
	}
}
