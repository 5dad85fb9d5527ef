/*
 * Installs and uninstalls the service under a name typed at the console, so several copies of the
 * executable can be installed side by side. The installer tool finds the class through
 * RunInstaller. Install and Uninstall set serviceInstaller1's ServiceName, then hand over to the
 * base installer, which acts on both installers added in InitializeComponent.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.ComponentModel;
using System.ServiceProcess;

namespace edu.zennelor.Zaldetor.Procrastinate
{
	[RunInstaller(true)]
	public class ProcrasInstaller : Installer
	{
		private ServiceProcessInstaller serviceProcessInstaller1;
		private ServiceInstaller serviceInstaller1;
		private Container components;

		public ProcrasInstaller()
		{
			InitializeComponent();
		}

		#region Component Designer generated code
		
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
			this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
			// 
			// serviceProcessInstaller1
			// 
			this.serviceProcessInstaller1.Password = null;
			this.serviceProcessInstaller1.Username = null;
			// 
			// serviceInstaller1
			// 
			Installers.AddRange(new Installer[] {
													this.serviceProcessInstaller1,
													this.serviceInstaller1});

		}
		#endregion

		public override void Install(IDictionary stateSaver)
		{
			string name="";
			// Asks until a non-empty name is confirmed with "yes" or "y". The name tells installed
			// copies apart.
			while(name == "")
			{
				PrintIntro();
				name = Console.ReadLine();
				Console.WriteLine("Are you sure you want to call this installation '" + name + "'?");
				// Case and surrounding spaces are ignored, so "Y " or "YES" confirm. Any other
				// answer, even an empty one, clears the name and shows the prompt again.
				string ans = Console.ReadLine().Trim();
				switch(ans.ToLower())
				{
					case "yes":
					case "y":
						serviceInstaller1.ServiceName = name;
						break;
					default: name = ""; break;
				}
			}
			// The base installer runs only after the loop, so ServiceName is always a confirmed,
			// non-empty name by then.
			base.Install (stateSaver);
		}

		public override void Uninstall(IDictionary savedState)
		{
			Console.WriteLine("\n\nPlease enter the name of the ZALDETORJobs service you'd like to uninstall:\n");
			// Must be the same name given at install time.
			this.serviceInstaller1.ServiceName = Console.ReadLine();
			base.Uninstall (savedState);
		}

		private void PrintIntro()
		{
			Console.WriteLine(
@"
ZALDETORJobs Service Setup

This service consists of two parts:

The 'Jobs' portion of this service processes and executes 'long' 
queries for ZALDETORJobs.

The 'Output' portion of this service processes and executes table
extraction jobs, like CSV, FITS, etc.

Whether one portion or both is run is determined by the config file.
To run two portions, copy the executable to a file with a different name, 
and also give it a different name here.

Please enter a name by which you'd like to identify this service:

");
		}
	}
}
