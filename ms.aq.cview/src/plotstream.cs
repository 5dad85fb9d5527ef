/*
 * Serves the stream kept in session as a PNG response, copying it in chunks of up to 1024 bytes.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using ms.aq.cview;

namespace ms.aq.cview
{
    public class plotstream : System.Web.UI.Page
    {
	public plotstream() {
	}

	protected override void OnInit(EventArgs e) {
		this.InitializeComponent();
		base.OnInit(e);
	}
	
	/// <summary>
	/// Sends an empty PNG response when the session holds no stream.
	/// </summary>
	private void InitializeComponent() {
		Response.ContentType = "image/png";

                System.IO.Stream s = null;

		if (Session["ISTREAM"] == null)
			return;
		
		s = (System.IO.Stream)Session["ISTREAM"];
		// the image is sent again on a reload
		s.Position = 0;

		byte[] buff = new byte[1024];
		int p = 0;
		int b = 0;
		  
		while (s.CanRead) {
			if (p + buff.Length > s.Length)
				b = (int)s.Length - p;
			else b = buff.Length;
			
			b = s.Read(buff,0,b);
			if (b <= 0)
				return;		// that's it!
			
			Response.OutputStream.Write(buff,0,b);
			p += b;
		}
	}
    }
}
