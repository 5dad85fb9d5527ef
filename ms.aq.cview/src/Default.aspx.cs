/*
 * On page initialization, checks the login through WebUtils.CheckLoggedIn, then stores the
 * request's tableName parameter in session state under the BPTABLE key.
 */
using System;
using System.Web.UI;
using edu.zennelor.Zaldetor.Web;
using ms.aq.cview.query;
using ms.aq.cview.util;
using edu.zennelor.Zaldetor.Jobs;

namespace ms.aq.cview
{
    public class BPDefault : System.Web.UI.Page
    {
        public const string BPTABLE = "BPTABLE";
        protected string[] tables;

        protected override void OnInit(EventArgs e)
        {
            WebUtils.CheckLoggedIn(Session, Response, Request, false, "../");

            Session[BPTABLE] = Request.Params["tableName"];
        }
    }
}
