/*
 * Lets a logged-in user create a group. Page_Load reads the description request parameter and the
 * session user id into fields, then the Go handler checks them with the name box text, creates the
 * group and redirects to groups.aspx with a result or error message.
 */
using System;
using System.ComponentModel;
using System.Media;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace edu.zennelor.Zaldetor.Web {
public class CreateGroup : System.Web.UI.Page {

    protected string lmessage = null;
    protected System.Web.UI.WebControls.TextBox nameBox;
    protected long wsid;
    protected System.Web.UI.WebControls.Button button;
    protected string description;

    private void Page_Load(object sender, System.EventArgs e) {
        this.description = Request.Params["description"];
        WebUtils.CheckLoggedIn(Session, Response, Request);
        // The unboxing cast needs Session["USER"] to hold a long; any other type throws
        // InvalidCastException.
        this.wsid = (long)Session["USER"];
    }

    override protected void OnInit(System.EventArgs e)
    {
        //
        // CODEGEN: This call is required by the ASP.NET Web Form Designer.
        //
        InitializeComponent();
        base.OnInit(e);
    }
		
    /// <summary>
    ///		Required method for Designer support - do not modify
    ///		the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {    
        this.Load += new System.EventHandler(this.Page_Load);
    }

    protected void Go(Object sender, EventArgs args) {
        // Description and name each need at least 3 characters; on failure nothing is redirected,
        // so this page renders again.
        if (description == null || description.Length < 3 || nameBox.Text.Length < 3) {
            lmessage = "Please fill out all fields";
            return;
        }
        try {
            new Users.ZaldetorGroups().CreateGroup(wsid, nameBox.Text, description);
            lmessage = "New group created called '" + nameBox.Text + "'";
        } catch (Exception e1) {
            // A failed creation still reaches the redirect, with the exception text as the
            // message.
            lmessage = e1.Message;
        }
        // UrlEncode keeps spaces and quotes in the message from breaking the query string.
        Response.Redirect("groups.aspx?lmessage=" + Server.UrlEncode(lmessage));
    }
}

}
