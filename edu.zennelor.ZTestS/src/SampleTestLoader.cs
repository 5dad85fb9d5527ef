using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace edu.zennelor.ZTestS {
	public class SampleTestLoader : ZTestLoader {
		public override bool IsInitialized() {
			return true;
		}



		public override void Page_Load(object sender, EventArgs eee)
		{
			base.Page_Load(sender,eee);
		}

		public override void LoadGroups() {
			if (!IsInitialized()) return;

			//sample tests
			ZGroup[] sampleGroup = new ZGroup[1];
			ZGroup g = new ZGroup("Sample Group");
			g.Tests = GetSampleTest();
			g.Description = "Tests may be arranged in groups.  Groups and tests may be run all at once or individually.";
			sampleGroup[0] = g;
	
			// Assigned before the NUnit load so the sample group is already set if the library
			// load throws.
			groups = sampleGroup;

			//NUnit tests, from the test DLL the ZTestDll setting names (e.g. ~/bin/x.dll)
			ZGroup[] nunitgroup = NUnitFactory.NUnitDll2ZGroups(this, Server.MapPath(System.Configuration.ConfigurationSettings.AppSettings["ZTestDll"]));
			// The factory returns null when no fixture yields tests; an empty array keeps the
			// merge below uniform.
			if (nunitgroup == null) nunitgroup = new ZGroup[0];
	
			//merge it all together....
			groups = new ZGroup[sampleGroup.Length+nunitgroup.Length];
			
			for (int i=0;i<sampleGroup.Length;i++) {
				groups[i] = sampleGroup[i];
			}

			for (int i=0;i<nunitgroup.Length;i++) {
				groups[i+sampleGroup.Length] = nunitgroup[i];
			}
		}


		/// <summary>
		/// Builds one passing test (x = 3) and one failing test (x = 4), with no cleanup delegate.
		/// </summary>
		private ZTest[] GetSampleTest() {
			ZTest[] tList = new ZTest[2];
			tList[0] = new SimpleTest(this, null, "passing test", "this test should pass", 3);
			tList[1] = new SimpleTest(this, null, "failing test", "this test should fail", 4);
			return tList;
		}




			#region Web Form Designer generated code
			override protected void OnInit(EventArgs e)
			{
				//
				// CODEGEN: This call is required by the ASP.NET Web Form Designer.
				//
				InitializeComponent();
				// InitializeComponent must run first so the Load handler is wired before the base
				// raises Init.
				base.OnInit(e);
			}
		
			/// <summary>
			/// Required method for Designer support - do not modify
			/// the contents of this method with the code editor.
			/// </summary>
			private void InitializeComponent()
			{    
				this.Load += new System.EventHandler(Page_Load);
			}

			#endregion

	}
}
