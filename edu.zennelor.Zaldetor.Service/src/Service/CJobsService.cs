/*
 * Hosts the job and output worker threads as a Windows service, or runs them from a console when
 * the program gets any argument. OnStart reads the ServiceMode setting, then builds and starts the
 * CJobsDBThread workers that mode calls for and keeps each in a field so OnStop can halt them. The
 * static asService flag, set before any worker starts, decides whether Log writes to the event log
 * or to the console.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Diagnostics;
using System.ServiceProcess;
using System.Configuration;
using edu.zennelor.Zaldetor.Jobs;
using edu.zennelor.Zaldetor.Users;
using edu.zennelor.Zaldetor.Util;


namespace edu.zennelor.Zaldetor.Service
{
    public class CJobsService : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// Values of the ServiceMode setting: 0 starts the run, cancel and cleanup threads, 1
        /// starts the two output threads and 2 starts all five; any other number starts none.
        /// </summary>
        public const int JOBS = 0;
        public const int OUTPUT = 1;
        public const int BOTH = 2;

        /// <summary>
        /// Main and Run set this before any worker starts; Log reads it from every worker thread.
        /// </summary>
        public static bool asService = true;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// The BOTH that Main sets lasts only until OnStart parses the setting and overwrites it.
        /// </summary>
        public static int MODE;

        /// <summary>
        /// OnStart makes the threads of its mode only: constructing RunJobsThread opens its
        /// connection and resets running jobs to failed, which an OUTPUT copy must not do.
        /// </summary>
        CJobsDBThread rjt;
        CJobsDBThread cjt;

        CJobsDBThread ot;
        CJobsDBThread mt;
        CJobsDBThread oct;

        public CJobsService()
        {
        }

        public static void Main(string[] args)
        {
            MODE = BOTH;
            // Any argument, whatever its value, switches to console mode.
            if (args.Length > 0)
            {
                asService = false;
            }

            Run();
        }

        public static void Run()
        {
            if (asService)
            {
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[] { new CJobsService() };
                ServiceBase.Run(ServicesToRun);
            }
            else
            {
                Console.Out.WriteLine("Running from command line");
                CJobsService service = new CJobsService();
                asService = false;
                // In console mode OnStart is called directly with null args and returns once the
                // threads are started; the process keeps running on those foreground threads.
                service.OnStart(null);
            }
        }


        protected override void OnStart(string[] args)
        {

            // A missing or blank setting throws before any thread is made, and a non-numeric value
            // throws from int.Parse. Example: " 2 " trims to 2, so both blocks below run.
            string m = System.Configuration.ConfigurationSettings.AppSettings["ServiceMode"];
            if ((m == null) || (m.Length <= 0))
                throw new Exception("ServiceMode must be specified");
            MODE = int.Parse(m.Trim());

            if ((MODE == JOBS) || (MODE == BOTH))
            {
                rjt = new RunJobsThread();
                cjt = new CancelJobsThread();
                mt = new JobCleanThread();
                // Each StartThread first writes that worker's row to servicestatus, so a failure
                // there throws out of OnStart before the later threads start.
                rjt.StartThread();
                Log("Jobs service started", System.Diagnostics.EventLogEntryType.Information);
                cjt.StartThread();
                Log("Cancel service started", System.Diagnostics.EventLogEntryType.Information);
                mt.StartThread();
                Log("QuickJobCleanup service started", System.Diagnostics.EventLogEntryType.Information);
            }

            if ((MODE == OUTPUT) || (MODE == BOTH))
            {
                ot = new OutputThread();
                oct = new OutputCleanupThread();
                ot.StartThread();
                Log("Output service started", System.Diagnostics.EventLogEntryType.Information);
                oct.StartThread();
                Log("Output cleanup service started", System.Diagnostics.EventLogEntryType.Information);
            }
        }

        protected override void OnStop()
        {
            // every thread OnStart made for its mode
            foreach (CJobsDBThread t in new CJobsDBThread[] { rjt, cjt, mt, ot, oct })
                if (t != null)
                    t.HaltThread();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region System.Diagnostics.EventLog 
        /// <summary>
        /// writes to the event log if it can, and the console if it can't
        /// </summary>
        public static void Log(string s, System.Diagnostics.EventLogEntryType et)
        {
            try
            {
                // Any exception from the event log calls or the console is swallowed, so Log never
                // throws to its caller.
                if (asService)
                {
                    if (!System.Diagnostics.EventLog.SourceExists("ZaldetorJobs"))
                    {
                        System.Diagnostics.EventLog.CreateEventSource("ZaldetorJobs", "ZaldetorJobsServiceLog");
                    }
                    // The source is created on first use in its own log, and every entry carries
                    // event id 234.
                    System.Diagnostics.EventLog.WriteEntry("ZaldetorJobs", s, et, 234);
                }
                else
                {
                    Console.WriteLine(s);
                }
            }
            catch
            {
            }
        }
        #endregion
    }
}
