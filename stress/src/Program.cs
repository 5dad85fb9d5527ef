/*
 * Loads test account ids, a context name and a per-account run count from app settings, and holds
 * two query texts. DJob submits one query as a job, polls it every three seconds until its status
 * reaches 4 or more, and runs a cleanup statement in MyDB before and after. Main runs only debug,
 * which renames users through Users and requires that one account reading or updating the other's
 * record throws ZaldetorJobsException.
 */
using edu.zennelor.Zaldetor.Jobs;
using edu.zennelor.Zaldetor.Services;
using edu.zennelor.Zaldetor.Util;
using System;

using System.Configuration;
using System.Threading;

namespace stress
{
    class Program
    {

        private const string Q_SEL1 = "SELECT objID"; // selecting objID
        private const string Q_REST1 = "\nFROM Galaxy \n"
            + "WHERE \n"
            + "  r < 17\t\t\t-- r IS NOT deredenned\n"
            + "  and extinction_r > 0.275\t-- extinction more than 0.175\n";
        private const string Q_SEL2 = "select *";
        private const string Q_REST2 = "\nFROM photoobj\n";

        private static long[] wsid_back = null;
        /// <summary>
        /// Parsed once on first read: "12, 34" gives {12, 34}. A non-numeric part throws
        /// FormatException, and a missing setting makes Split throw NullReferenceException.
        /// </summary>
        private static long[] WSID
        {
            get
            {
                if (null == wsid_back)
                {
                    string[] parts = ConfigurationSettings.AppSettings["test_accounts"].Split(',');
                    wsid_back = new long[parts.Length];
                    for (int i = 0; i < parts.Length; i++)
                    {
                        wsid_back[i] = long.Parse(parts[i].Trim());
                    }
                }
                return wsid_back;
            }
        }

        private static string CONTEXT = ConfigurationSettings.AppSettings["test_context"];
        /// <summary>
        /// Parsed during type initialization, so a bad or missing value fails every first use of
        /// Program.
        /// </summary>
        private static int EXECS_PER_ACCOUNT = int.Parse(ConfigurationSettings.AppSettings["execs_per_account"]);
        private static int MAX_THREADS = 1000;
        private const string LBL_PRE = "STRESS_JOB ";
        class DJob
        {
            private const int POLL_DELAY = 3000; // poll query status at intervals 
            private string q, context, lbl, cleanup;
            private long id, wsid;
            private int end_status;
            private ZaldetorJobs cj;
            public DJob(long wsid, string query, string context, string label, string cleanup)
            {
                this.q = query;
                this.lbl = label;
                this.wsid = wsid;
                this.context = context;
                this.cleanup = cleanup;
                cj = new ZaldetorJobs();
            }
            public void Run(object state)
            {
                this.maybeCleanup();
                id = cj.SubmitJob(wsid, q, context, lbl, 500, 0);
                Job j;
                Console.WriteLine("Started " + lbl + " [" + id + "]");
                // Takes the first match for this job id and treats any status below 4 as still
                // running. The sleep follows each lookup, so even a finished job costs one
                // three-second wait.
                do
                {
                    j = cj.FindJob(wsid, "jobid = " + id)[0];
                    System.Threading.Thread.Sleep(POLL_DELAY);
                } while (j.Status < 4);
                // Keeps the final status, which is always 4 or more once the loop exits.
                end_status = j.Status;
                this.maybeCleanup();
                Console.WriteLine("Completed " + lbl + " [" + id + "]");

            }

            /// <summary>
            /// Runs the cleanup text as a short job labelled "CLEANUP " plus the job label. Every
            /// exception is swallowed, so a failed cleanup never stops Run.
            /// </summary>
            private void maybeCleanup()
            {
                try 
                {
                    cj.SubmitShortJob(wsid, cleanup, "MyDB", "CLEANUP " + lbl, 0);
                } catch
                {
                    ; // ok
                }
            }
        }

        static void debug()
        {
            long withright = 1759332931;
            long noright = 693718806;
            Users u = new Users();
            CJUser user1 = u.GetUsers(withright, "x", "wsid : " + withright)[0];

 
            user1.Name = "skddfd";
            u.UpdateAccount(withright, "x", user1);
            // withright reads noright's record with this filter, and no exception is expected.
            user1 = u.GetUsers(withright, "x", "wsid : " + noright)[0];

            user1.Name = "skdgdfd";
            u.UpdateAccount(withright, "x", user1);

            user1 = u.GetUsers(noright, "x", null)[0];
            user1.Name = "skdgdffd";
            u.UpdateAccount(noright, "x", user1);

            // If the read succeeds, the plain Exception thrown next is not caught by the
            // ZaldetorJobsException handler and escapes as a failure.
            try
            {
                user1 = u.GetUsers(noright, "x", "wsid : " + withright)[0];
                throw new Exception("FAIL");
            }
            catch (ZaldetorJobsException)
            {
                ; // ok
            }

            user1 = u.GetUsers(withright, "x", "wsid : " + withright)[0];
            user1.Name = "sdfdf";
            // The same check for writes: noright updating withright's record must throw
            // ZaldetorJobsException.
            try
            {


                u.UpdateAccount(noright, "x", user1);
                throw new Exception("FAIL");
            }
            catch (ZaldetorJobsException)
            {
                ; // ok
            }
        }
        static void Main(string[] args)
        {
            debug();
        }
    }
}
