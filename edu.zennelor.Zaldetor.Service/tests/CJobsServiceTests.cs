/*
 * Runs the service's five job threads in the test process and checks their effects in the jobs
 * table and the output folder. The fixture setup submits every job and plants the files and the
 * stale row before any thread starts, so each test only polls for an end state through WaitFor.
 * The tests share those jobs and their order of running is not fixed, so each one waits for the
 * states it needs itself. One test also starts a second copy of the service under mono and stops
 * it with a signal.
 */
using System;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Threading;
using NUnit.Framework;
using edu.zennelor.Zaldetor.Jobs;
using edu.zennelor.Zaldetor.Util;

namespace edu.zennelor.Zaldetor.Service
{
    /// <summary>
    /// Runs the service's threads in this process against the SQL Server stand-in (schema and
    /// sample data on 127.0.0.1,1433). No other jobs service may work on that BatchAdmin meanwhile.
    /// </summary>
    [TestFixture]
    public class CJobsServiceTests
    {
        /// <summary>
        /// ReadLine blocks for good instead of returning null, so code that reads the console waits
        /// rather than seeing end of input.
        /// </summary>
        class Keyboard : TextReader
        {
            public override string ReadLine() { Thread.Sleep(Timeout.Infinite); return null; }
        }

        /// <summary>
        /// Two sample accounts; ADMIN's MyDB holds the stars table used by the output jobs.
        /// </summary>
        const long ADMIN = 1759332931, USER = 693718806;
        /// <summary>
        /// Ticks make the table and file names unique for each run.
        /// </summary>
        string tag = "t" + DateTime.Now.Ticks;
        ZaldetorJobs cj = new ZaldetorJobs();
        CJobsDBThread[] threads;
        DateTime started;
        long intoJob, missingJob, longJob, csvJob, fitsJob, staleJob;
        /// <summary>
        /// OutputFolder is the same setting OutputThread writes to and OutputCleanupThread empties.
        /// </summary>
        string folder = ConfigurationManager.AppSettings["OutputFolder"], oldFile, newFile;

        [TestFixtureSetUp]
        public void StartThreads()
        {
            Console.SetIn(new Keyboard()); // a console where nobody presses Enter
            // Expected to finish with 10 rows in a new MyDB table named by the tag.
            intoJob = cj.SubmitJob(ADMIN, "select objID, ra, dec into mydb." + tag + " from PhotoObj where type = 3", "SKY", "into", 500, 0);
            missingJob = cj.SubmitJob(ADMIN, "select * from nosuchtable", "MYDB", "missing", 500, 0);
            // An eight-way cross join, long enough to still be running when the cancel test asks
            // for it to stop.
            longJob = cj.SubmitJob(USER, "select count(*) as n into mydb." + tag + " from PhotoObj a, PhotoObj b, PhotoObj c, PhotoObj d, PhotoObj e, PhotoObj f, PhotoObj g, PhotoObj h", "SKY", "long", 500, 0);
            csvJob = new TableJobs().QueryFileOutput(ADMIN, "select * from stars", "CSV", "MYDB", null, "csv");
            // FITS has no case in OutputThread.WriteOutput, so this job is expected to fail.
            fitsJob = new TableJobs().QueryFileOutput(ADMIN, "select * from stars", "FITS", "MYDB", null, "fits");

            Directory.CreateDirectory(folder);
            oldFile = Path.Combine(folder, tag + "_old.csv");
            newFile = Path.Combine(folder, tag + "_new.csv");
            File.WriteAllText(oldFile, "old");
            File.WriteAllText(newFile, "new");
            // Dated 30 days back, so the cleanup pass deletes it as long as OutputMaxAgeHours is
            // under 720. newFile stays.
            File.SetLastWriteTime(oldFile, DateTime.Now.AddDays(-30));

            // Taken before the threads are built; the heartbeat test measures from it.
            started = DateTime.Now;
            threads = new CJobsDBThread[] { new RunJobsThread(), new CancelJobsThread(), new JobCleanThread(), new OutputThread(), new OutputCleanupThread() };
            // A quick-queue job left running for two hours, for JobCleanThread's first pass.
            staleJob = Convert.ToInt64(SqlFactory.select_param(
                "insert into jobs (webservicesid, target, status, hostip, outputtype, taskname, timesubmit, vtimesubmit, timestart) " +
                "values (@WSID, 'NOWHERE', 1, 'skyq', 'QUERY', 'stale', @T, @T, @T) select scope_identity()",
                new string[] { "@WSID", "@T" }, new SqlDbType[] { SqlDbType.BigInt, SqlDbType.DateTime }, new int[] { 8, 8 },
                new object[] { ADMIN, DateTime.Now.AddHours(-2) }).Tables[0].Rows[0][0]);
            // Starting the threads only after the stale row exists lets JobCleanThread's first
            // pass see that row.
            foreach (CJobsDBThread t in threads) t.StartThread();
        }

        [TestFixtureTearDown]
        public void StopThreads()
        {
            // Each thread is halted before the files the tests made are removed.
            foreach (CJobsDBThread t in threads) t.HaltThread();
            File.Delete(newFile);
            File.Delete(Path.Combine(folder, "output_" + csvJob + ".csv"));
        }

        /// <summary>
        /// Polls the job once a second until its status is one of those given. After 90 tries,
        /// about 90 seconds, it returns whatever status the job has, and the caller's assertion
        /// reports it.
        /// </summary>
        private Job WaitFor(long jobid, params int[] statuses)
        {
            for (int i = 0; ; i++)
            {
                // Throws if no row has that job id.
                Job job = cj.FindJob(ID.SERVICE_ID, "jobid = " + jobid)[0];
                if (Array.IndexOf(statuses, job.Status) > -1 || i >= 90) return job;
                Thread.Sleep(1000);
            }
        }

        [Test]
        public void SelectIntoJobFinishesWithTheTableInMyDB()
        {
            // Waits for either end state, then asserts finished (5) with the job's message shown
            // if it failed (4).
            Job job = WaitFor(intoJob, 4, 5);
            Assert.AreEqual(5, job.Status, job.Message);
            Assert.AreEqual(10, job.Rows);
            Assert.AreEqual(tag, job.Created_Table);
            Assert.AreEqual(10, cj.SubmitShortJob(ADMIN, "select * from " + tag, "MYDB", "check", 1).Tables[0].Rows.Count);
        }

        [Test]
        public void MissingTableFailsTheJob()
        {
            Job job = WaitFor(missingJob, 4, 5);
            Assert.AreEqual(4, job.Status);
            StringAssert.Contains("Invalid object name", job.Message);
        }

        [Test]
        public void CancellingARunningJobEndsCancelled()
        {
            // The job must be seen running (1); if it already ended, the assertion fails.
            Assert.AreEqual(1, WaitFor(longJob, 1, 3, 4, 5).Status);
            // Status 2 asks for cancellation; the test expects the job to end at 3 with "Job
            // cancelled.".
            SqlFactory.nonselect_param("update jobs set status = 2 where jobid = @JOBID", new string[] { "@JOBID" },
                new SqlDbType[] { SqlDbType.BigInt }, new int[] { 8 }, new object[] { longJob });
            WaitFor(longJob, 3, 4, 5);
            // Checks again after three seconds so a later change, such as a failure overwriting
            // the cancel, would be caught.
            Thread.Sleep(3000);
            Job job = WaitFor(longJob, 3, 4, 5);
            Assert.AreEqual(3, job.Status, job.Message);
            Assert.AreEqual("Job cancelled.", job.Message);
        }

        [Test]
        public void JobCleanupFailsStaleQuickJobsAtStart()
        {
            // Only status 4 ends the wait; JobCleanThread is expected to fail the two-hour-old
            // running row with "Job failed".
            Job job = WaitFor(staleJob, 4);
            Assert.AreEqual(4, job.Status);
            Assert.AreEqual("Job failed", job.Message);
        }

        [Test]
        public void CsvOutputJobWritesTheFile()
        {
            Job job = WaitFor(csvJob, 4, 5);
            Assert.AreEqual(5, job.Status, job.Message);
            string file = "output_" + csvJob + ".csv";
            Assert.AreEqual(ConfigurationManager.AppSettings["OutputURL"] + file, job.OutputLoc);
            // Header plus 10 data rows makes 11 lines. The header starts with "# ", as
            // DataConverter's CSV writer produces.
            string[] lines = File.ReadAllText(Path.Combine(folder, file)).Trim().Split('\n');
            Assert.AreEqual("# id,ra,dec,mag,name", lines[0]);
            Assert.AreEqual(11, lines.Length);
        }

        [Test]
        public void OutputCopyUnderMonoServiceLeavesRunningJobsAndStops()
        {
            WaitFor(csvJob, 4, 5);
            WaitFor(fitsJob, 4, 5);
            // A QUERY job left running on host 'nowhere'; the second service copy must not touch
            // it.
            long running = Convert.ToInt64(SqlFactory.select_param(
                "insert into jobs (webservicesid, target, status, hostip, outputtype, taskname, timesubmit, vtimesubmit, timestart) " +
                "values (@WSID, 'NOWHERE', 1, 'nowhere', 'QUERY', 'running', getdate(), getdate(), getdate()) select scope_identity()",
                new string[] { "@WSID" }, new SqlDbType[] { SqlDbType.BigInt }, new int[] { 8 }, new object[] { ADMIN }).Tables[0].Rows[0][0]);
            // a second copy of the service, installed for output jobs only
            string dir = Path.Combine(Path.GetTempPath(), tag);
            Directory.CreateDirectory(dir);
            foreach (string f in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                File.Copy(f, Path.Combine(dir, Path.GetFileName(f)), true);
            string config = Path.Combine(dir, "CJobsService.exe.config");
            // The Replace changes only this exact attribute text; if the text differs, the copy
            // keeps its original mode.
            File.WriteAllText(config, File.ReadAllText(config).Replace("\"ServiceMode\" value=\"2\"", "\"ServiceMode\" value=\"1\""));
            // Paths are for mono on Linux. The lock file and working directory sit inside the
            // temporary copy.
            Process service = Process.Start(new ProcessStartInfo("mono", "/usr/lib/mono/4.5/mono-service.exe -l:" + dir + "/lock -d:" + dir + " CJobsService.exe") { UseShellExecute = false });
            try
            {
                Thread.Sleep(5000);
                // After five seconds of the copy running, the planted job must still be running.
                Assert.AreEqual(1, WaitFor(running, 1).Status);
                // SIGTERM must stop the copy within 15 seconds with exit code 0.
                Process.Start("kill", "-TERM " + service.Id).WaitForExit();
                Assert.IsTrue(service.WaitForExit(15000), "the service did not stop");
                Assert.AreEqual(0, service.ExitCode);
            }
            finally
            {
                // A copy that did not stop is killed before its folder is deleted.
                if (!service.HasExited) service.Kill();
                Directory.Delete(dir, true);
            }
        }

        [Test]
        public void UnknownOutputTypeFails()
        {
            // The message must name the unknown type.
            Job job = WaitFor(fitsJob, 4, 5);
            Assert.AreEqual(4, job.Status);
            StringAssert.Contains("FITS", job.Message);
        }

        [Test]
        public void OutputCleanupDeletesOldFilesAtStart()
        {
            // The cleanup thread works before its first sleep, so two seconds after setup its
            // first pass is expected to be done.
            Thread.Sleep(2000);
            Assert.IsFalse(File.Exists(oldFile));
            Assert.IsTrue(File.Exists(newFile));
        }

        [Test]
        public void EveryThreadSendsItsHeartbeat()
        {
            WaitFor(csvJob, 4, 5);
            // Sleeps until 20 seconds after started; for example, if 8 seconds have passed it
            // sleeps 12 more.
            Thread.Sleep(Math.Max(0, 20000 - (int)(DateTime.Now - started).TotalMilliseconds));
            DataTable rows = SqlFactory.select("select name, state, lastcycle from servicestatus").Tables[0];
            foreach (CJobsDBThread t in threads)
            {
                // Exactly one servicestatus row per thread, matched by ServiceName.
                DataRow[] r = rows.Select("name = '" + t.ServiceName + "'");
                Assert.AreEqual(1, r.Length, t.ServiceName);
                Assert.AreEqual("OK", r[0]["state"], t.ServiceName);
                // The cleanup threads beat right at start, the others after their first sleep.
                bool first = t is JobCleanThread || t is OutputCleanupThread;
                // The bound is started minus one second for the cleanup threads and started plus
                // five seconds for the others.
                Assert.Greater((DateTime)r[0]["lastcycle"], started.AddSeconds(first ? -1 : 5), t.ServiceName);
            }
        }
    }
}
