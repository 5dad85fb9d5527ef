namespace edu.zennelor.Zaldetor.Web
{
	using System;
	using System.Data;
	using System.Web.UI.WebControls;
	using edu.zennelor.Zaldetor.Users;
	using edu.zennelor.Zaldetor.Util;

	/// <summary>
	/// The sign-in page WebUtils.CheckLoggedIn sends visitors to: user id or email with the
	/// password, checked as JobUsers.GetWebServicesIdStatement does. Success puts the wsid (a long)
	/// in Session["USER"] and goes back to ReturnUrl, else to the group list.
	/// </summary>
	public class Login : System.Web.UI.Page
	{
		protected TextBox userBox;
		protected TextBox passwordBox;
		protected string lmessage;

		protected void SignIn(object sender, EventArgs e)
		{
			JobUsers ju = new JobUsers();
			ju.SetValue(JobUsers.USERID, userBox.Text);
			ju.SetValue(JobUsers.EMAIL, userBox.Text);
			ju.SetValue(JobUsers.PASSWORD, ZaldetorUsers.HashPassword(passwordBox.Text));
			DataTable t = SqlFactory.select(ju, JobUsers.GetWebServicesIdStatement).Tables[0];
			if (t.Rows.Count == 0)
			{
				lmessage = "Wrong user id or password.";
				return;
			}
			Session["USER"] = Convert.ToInt64(t.Rows[0][0]);
			string back = Request.QueryString["ReturnUrl"];
			Response.Redirect(back != null ? back : "groups.aspx");
		}
	}
}
