namespace edu.zennelor.Zaldetor.Web
{
	using System;
	using System.Web.UI.WebControls;
	using edu.zennelor.Zaldetor.Jobs;
	using edu.zennelor.Zaldetor.Output;

	/// <summary>
	/// The start of VODataCleaning.aspx: runs a query at once on a target and hands its result to
	/// that page through Session[VODataClean.RST]. A failing query shows the server's message.
	/// </summary>
	public class QuickQuery : System.Web.UI.Page
	{
		protected TextBox queryBox;
		protected TextBox targetBox;
		protected string lmessage;

		protected override void OnInit(EventArgs e)
		{
			WebUtils.CheckLoggedIn(Session, Response, Request);
			base.OnInit(e);
		}

		protected void Go(object sender, EventArgs e)
		{
			try
			{
				Session[VODataClean.RST] = new ZaldetorJobs().SubmitShortJob((long)Session["USER"], queryBox.Text, targetBox.Text, "quick query", 0);
			}
			catch (Exception ex)
			{
				lmessage = ex.Message;
				return;
			}
			Response.Redirect("VODataCleaning.aspx");
		}
	}
}
