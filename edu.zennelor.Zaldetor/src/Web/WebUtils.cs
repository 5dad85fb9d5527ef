/*
 * Guards pages by sending a visitor with no USER session entry to the sign-in page, carrying the
 * current raw URL so the visitor can come back.
 */
namespace edu.zennelor.Zaldetor.Web
{
	using System;
	using System.Web;
	using System.Web.SessionState;

	/// <summary>
	/// Sign-in check every page makes first.
	/// </summary>
	public class WebUtils
	{
		public static void CheckLoggedIn(HttpSessionState session, HttpResponse response, HttpRequest request)
		{
			// Uses the application-root prefix, so the redirect goes to ~/login.aspx?ReturnUrl=
			// followed by the encoded raw URL.
			CheckLoggedIn(session, response, request, false, "~/");
		}

		/// <summary>
		/// Without Session["USER"] the visitor goes to the sign-in page, which sends him back to
		/// this page afterwards, and the request ends here. path is the prefix to the sign-in page
		/// ("../" from /cview/; the short form uses the application root). The one caller passing flag passes false; nothing says what true
		/// would do, so it changes nothing.
		/// </summary>
		public static void CheckLoggedIn(HttpSessionState session, HttpResponse response, HttpRequest request, bool flag, string path)
		{
			// Any non-null value counts as signed in; the stored object itself is never examined.
			if (session["USER"] == null)
				response.Redirect(path + "login.aspx?ReturnUrl=" + HttpUtility.UrlEncode(request.RawUrl), true);
		}
	}
}
