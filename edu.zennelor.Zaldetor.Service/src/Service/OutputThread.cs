/*
 * Two background threads of the jobs service. OutputThread wakes every ten seconds, takes waiting
 * jobs that want a file rather than a quick result, runs each one's query through DRStatement and
 * writes a CSV or XML file to OutputFolder. It then ends the job with its row count and a download
 * address, or fails it with the error's message. OutputCleanupThread works first and then sleeps
 * an hour, each pass deleting files in that folder older than OutputMaxAgeHours. Both report each
 * pass through CycleComplete and log errors rather than ending their loops.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using edu.zennelor.Zaldetor.Jobs;
using edu.zennelor.Zaldetor.Util;
using net.taltaza.VOTable;

namespace edu.zennelor.Zaldetor.Service
{
    //this thread picks up waiting output jobs, runs their queries against the owner's MyDB
    //and writes the results to files in the output folder
    public class OutputThread : CJobsDBThread
    {
        /// <summary>
        /// Status 0 rows are waiting; QUERY and HEARTBEAT rows are never taken here. The oldest
        /// vtimesubmit comes first, so jobs are written in submission order.
        /// </summary>
        private const string OUTPUT_JOBS_QUERY = @"
select * from jobs
where status = 0 and outputtype <> 'QUERY' and outputtype <> 'HEARTBEAT'
order by vtimesubmit asc
";
        /// <summary>
        /// Status 5 is the finished state the tests expect. The parameter names must match those
        /// passed in WriteOutput.
        /// </summary>
        private const string END_JOB_QUERY = "update jobs set status = 5, rows = @Rows, outputloc = @OutputLoc, timeend = getdate() where jobid = @JobID";

        private const int CYCLE_DELAY_SECONDS = 10;

        public override string ServiceName { get { return "Output Service"; } }
        public override string ServiceDescription { get { return "Writes the results of output jobs to files."; } }
        public override int DefaultPanicMinutes { get { return 5; } }

        /// <summary>
        /// One command, bound in the constructor to the connection opened there, is reused on every
        /// pass.
        /// </summary>
        private SqlCommand ojqCom = new SqlCommand();
        /// <summary>
        /// Static, so every OutputThread instance shares this one ZaldetorJobs.
        /// </summary>
        static private ZaldetorJobs cj = new ZaldetorJobs();

        public OutputThread()
        {
            // The connection opens while the thread is being built, so creating the thread fails
            // at once if the database can't be reached.
            con.Open();
            ojqCom.Connection = con;
            ojqCom.CommandText = OUTPUT_JOBS_QUERY;
        }

        protected override void Run()
        {
            while (true)
            {
                try
                {
                    // The sleep comes before the work, so the first pass and first heartbeat come
                    // about ten seconds after start. CycleComplete is called even when State is
                    // not OK.
                    Thread.Sleep(CYCLE_DELAY_SECONDS * 1000);
                    CycleComplete();
                    if (State == CJobsDBState.OK)
                    {
                        // Jobs are written one after another on this thread, so a slow query
                        // delays every later job in the list.
                        foreach (Job job in DataConverter.dataTable2Job(BatchAdminQuery(ojqCom).Tables[0]))
                            WriteOutput(job);
                    }
                }
                catch (Exception e)
                {
                    // Any error of a pass is logged and the loop goes on with the next cycle; the
                    // loop has no exit of its own.
                    CJobsService.Log(e.ToString(), System.Diagnostics.EventLogEntryType.Error);
                }
            }
        }

        /// <summary>
        /// Runs the job's query on its owner's MyDB and writes the result as the job's output type
        /// (CSV, VOTABLE or DATASET xml) to OutputFolder. The job ends finished with the file's
        /// address under OutputURL as outputloc, or failed with the message.
        /// </summary>
        private void WriteOutput(Job job)
        {
            try
            {
                // The job is marked started before its query runs.
                SqlFactory.nonselect_param(ZaldetorJobs.StartJobStatement, new string[] { "@JOBID" }, new SqlDbType[] { SqlDbType.BigInt },
                    new int[] { 8 }, new object[] { job.JobID });
                // The two servers returned are handed to DRStatement in reverse index order.
                Server[] servers = cj.getVirtualHostAndMyDBServer(job.WebServicesID, job.Target, job.Estimate);
                DRStatement statement = new DRStatement(job, servers[1], servers[0], true, job.HostIP);
                statement.Run();
                // A cancelled statement returns here without writing a file or updating the job
                // row.
                if (statement.cancelled) { return; }
                // A query error is rethrown so the catch below fails the job with that error's
                // message.
                if (statement.Error != null) { throw statement.Error; }

                string folder = ConfigurationManager.AppSettings["OutputFolder"];
                // Worked name: job 42 with output type csv gives output_42.csv, and any other type
                // gives output_42.xml. The type is compared in upper case.
                string file = "output_" + job.JobID + (job.OutputType.ToUpper() == "CSV" ? ".csv" : ".xml");
                // Creates the folder if it is absent and does nothing if it exists. This runs
                // before the type check, so an unknown type still leaves the folder in place.
                Directory.CreateDirectory(folder);
                switch (job.OutputType.ToUpper())
                {
                    case "CSV":
                        DataConverter.dataSet2CSVFile(statement.dataSet, Path.Combine(folder, file));
                        break;
                    case "VOTABLE":
                        Serialize(typeof(VOTABLE), VOTableUtil.DataSet2VOTable(statement.dataSet), Path.Combine(folder, file));
                        break;
                    case "DATASET":
                        Serialize(typeof(DataSet), statement.dataSet, Path.Combine(folder, file));
                        break;
                    default:
                        // For example a FITS job fails here, with "FITS" in its message, before
                        // any file is written.
                        throw new ZaldetorJobsException("Unknown output type '" + job.OutputType + "'.");
                }
                // outputloc is OutputURL with the file name appended by plain concatenation, so
                // any separator must already end the setting.
                SqlFactory.nonselect_param(END_JOB_QUERY, new string[] { "@JobID", "@Rows", "@OutputLoc" },
                    new SqlDbType[] { SqlDbType.BigInt, SqlDbType.BigInt, SqlDbType.VarChar }, new int[] { 8, 8, 1000 },
                    new object[] { job.JobID, statement.Rows, ConfigurationManager.AppSettings["OutputURL"] + file });
            }
            catch (Exception e)
            {
                try
                {
                    // Failing the job can itself fail; that is caught below, so one bad job never
                    // stops the loop over the others.
                    ToughJobs.FailJob(0, job.WebServicesID, job.JobID, e.Message, job.Created_Table);
                }
                catch (Exception e1)
                {
                    CJobsService.Log(e1.ToString(), System.Diagnostics.EventLogEntryType.Error);
                }
            }
        }

        private static void Serialize(Type type, object o, string path)
        {
            // File.CreateText overwrites a file of the same name, so rerunning a job id replaces
            // its earlier output.
            using (StreamWriter writer = File.CreateText(path))
                new XmlSerializer(type).Serialize(writer, o);
        }

        protected override void Halt()
        {
        }
    }

    //this thread deletes output files older than OutputMaxAgeHours from the output folder
    public class OutputCleanupThread : CJobsDBThread
    {
        /// <summary>
        /// One hour between cleanup passes.
        /// </summary>
        private const int CYCLE_DELAY_SECONDS = 3600;

        public override string ServiceName { get { return "Output Cleanup Service"; } }
        public override string ServiceDescription { get { return "Deletes old output files."; } }
        public override int DefaultPanicMinutes { get { return 120; } }

        protected override void Run()
        {
            while (true)
            {
                // Works before sleeping, like JobCleanThread, so the first pass runs at start.
                try
                {
                    if (State == CJobsDBState.OK)
                    {
                        string folder = ConfigurationManager.AppSettings["OutputFolder"];
                        // Worked example: with OutputMaxAgeHours 24, any file last written more
                        // than 24 hours before now is deleted. A missing or unparsable setting
                        // throws, is logged, and that pass deletes nothing.
                        DateTime oldest = DateTime.Now.AddHours(-double.Parse(ConfigurationManager.AppSettings["OutputMaxAgeHours"]));
                        // A missing folder just means there is nothing to delete;
                        // Directory.GetFiles looks only at the folder's top level.
                        if (Directory.Exists(folder))
                            foreach (string file in Directory.GetFiles(folder))
                                if (File.GetLastWriteTime(file) < oldest)
                                    File.Delete(file);
                    }
                }
                catch (Exception e)
                {
                    CJobsService.Log(e.ToString(), System.Diagnostics.EventLogEntryType.Error);
                }

                // Heartbeat errors are swallowed so the sleep is always reached and the loop keeps
                // its hourly pace.
                try { CycleComplete(); }
                catch { }

                Thread.Sleep(CYCLE_DELAY_SECONDS * 1000);
            }
        }

        protected override void Halt()
        {
        }
    }
}
