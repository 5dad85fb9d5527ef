/*
 * Runs the job-queue workers of the service, each a CJobsDBThread subclass with its own loop, its
 * own thread and its own connection. StartThread writes the worker's row to servicestatus, and
 * each loop calls CycleComplete to read back an operator state and stamp LastCycle, doing its work
 * only while that state is OK. RunJobsThread starts waiting jobs per target up to each target's
 * limit and tracks them in the shared RunningJobs table. CancelJobsThread picks up jobs in status
 * 2 and kills them through that table, and JobCleanThread fails stale jobs and marks overdue
 * running ones as cancelling, which CancelJobsThread then handles.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Threading;
using edu.zennelor.Zaldetor.Jobs;
using edu.zennelor.Zaldetor.Users;
using edu.zennelor.Zaldetor.Util;


namespace edu.zennelor.Zaldetor.Service
{
	/// <summary>
	/// a helper class to the CJobsService class that start the threads.
	/// Each thread does its own thing.
	/// </summary>
    public abstract class CJobsDBThread
    {
        /// <summary>
        /// Starts as OK, so a loop can work on its first pass; afterwards it holds the last state
        /// parsed by CycleComplete, and a failed read leaves it unchanged.
        /// </summary>
        public CJobsDBState State = CJobsDBState.OK;
        private Thread thisThread;

        public const string QuickQueueNamesQuery = 
            @"
/*
 * names of all non-quick queues
 */
DECLARE @quickQueueNames TABLE(qname varchar(255))

INSERT INTO @quickQueueNames(qname)
select name as qname
from servers s1, (
	--quick queues
	select target, min(queue) as queue from servers
	group by target
) qq
where qq.queue = s1.queue and qq.target = s1.target
";

        public abstract string ServiceName{get;}
        public abstract string ServiceDescription{get;}
        public abstract int DefaultPanicMinutes{get;}

        protected abstract void Run();
        protected abstract void Halt();

        /*
         * calls con.close before finalizing
         */
        ~CJobsDBThread()
        {
            con.Dispose();
        }

        public void StartThread()
        {
            // The servicestatus row is written before the thread exists, so an error there stops
            // StartThread without ever starting Run.
            initServiceStatus();
            thisThread = new Thread(new ThreadStart(Run));
            thisThread.Start();
        }

        public void HaltThread()
        {
            Halt();
            // The Run loops in this file never return and their Halt methods are empty, so Abort
            // is what ends them.
            thisThread.Abort();
            // The connection is closed once the thread has ended: left to the finalizer, it fails
            // the process's exit.
            thisThread.Join();
            con.Close();
        }

        protected void CycleComplete()
        {
            string query = @"
select state from servicestatus where [name] = '" + ServiceName + @"'";

            try
            {
                DataSet ServiceState = edu.zennelor.Zaldetor.Util.SqlFactory.select(query);
                // The state column is parsed by name into CJobsDBState. A missing row, a null
                // value or an unknown name throws and is caught below, leaving State unchanged.
                State = (CJobsDBState)Enum.Parse(typeof(CJobsDBState), ServiceState.Tables[0].Rows[0][0] as string);

                // One-shot requests are turned into their follow-up and written back.
                // RestartGracefully becomes DownGracefully, so work stops from this cycle on;
                // RestartNow becomes OK, so work resumes. Any other state is written back
                // unchanged.
                switch (State)
                {
                    case CJobsDBState.RestartGracefully:
                        State = CJobsDBState.DownGracefully;
                        break;

                    case CJobsDBState.RestartNow:
                        State = CJobsDBState.OK;
                        break;
                }

                // LastCycle is stamped on each successful cycle whatever the state, so it keeps
                // moving even while work is paused.
                query = @"update servicestatus set LastCycle = getdate(), State = '" + 
                    State + "' where [name] = '" + ServiceName + "'";
                edu.zennelor.Zaldetor.Util.SqlFactory.insert(query);
            }
            catch(Exception fe)
            {
                // Failures here go only to the console, not to Log.
                Console.WriteLine(fe);
            }
        }

        private void initServiceStatus()
        {
            // Deletes and then reinserts the row, so each start resets the state to OK and the
            // panic minutes to the subclass's default.
            string query = @"
delete from servicestatus where [Name] = '" + ServiceName + @"'
insert into servicestatus values('" + ServiceName + "','" + ServiceDescription + @"',"
             + DefaultPanicMinutes + ",getdate(),'" + CJobsDBState.OK + @"')";

            try
            {
                edu.zennelor.Zaldetor.Util.SqlFactory.insert(query);
            }
            catch (SqlException e)
            {
                // Only a primary key error is tolerated, matched by text in the message. Any other
                // SqlException stops the start, and non-SQL exceptions are not caught here.
                if (e.Message.IndexOf("PRIMARY KEY") == -1) //ok if data is there already
                {
                    throw new Exception("Could not initialize service status", e);
                }
            }
        }

        private void EnsureConnectionIsOpen(SqlConnection con)
        {
            // Broken is closed before it is reopened, and a plain Closed is simply opened.
            // Connecting alone throws. The other listed states return, and any state not listed
            // falls through unchanged.
            switch (con.State)
            {
                case ConnectionState.Broken:
                    con.Close();
                    con.Open();
                    return;
                case ConnectionState.Closed:
                    con.Open();
                    return;
                case ConnectionState.Connecting:
                    throw new Exception("I didn't think this ever occured");
                case ConnectionState.Open:
                case ConnectionState.Open | ConnectionState.Connecting:
                case ConnectionState.Executing:
                case ConnectionState.Open | ConnectionState.Executing:
                case ConnectionState.Connecting | ConnectionState.Executing:
                case ConnectionState.Open | ConnectionState.Connecting | ConnectionState.Executing:
                case ConnectionState.Fetching:
                    return;
            }
        }


        /// <summary>
        /// Each worker has its own connection. Subclass constructors open it, and BatchAdminQuery
        /// reopens it when it is closed or broken.
        /// </summary>
        protected SqlConnection con = new SqlConnection(edu.zennelor.Zaldetor.Util.SqlFactory.JOBS_STRING);

        protected DataSet BatchAdminQuery(SqlCommand com)
        {
            // The adapter fills one DataTable per result set in order, so Tables[0] and Tables[1]
            // follow the statement's select order.
            EnsureConnectionIsOpen(com.Connection);
            SqlDataAdapter sda = new SqlDataAdapter(com);
            DataSet ds = new DataSet();
            sda.Fill(ds);
            return ds;
        }

    }

    //this thread picks up waiting jobs from the jobs table and starts them
    public class RunJobsThread : CJobsDBThread
    {
        private const string EXECUTING = "executing";
        private const string EXEC_CAP = "exec_cap";
        private const string CONTEXT = "context";

        /// <summary>
        /// First table: waiting (status 0) QUERY or HEARTBEAT jobs, oldest vtimesubmit first,
        /// dropping any whose user already has a job running or cancelling (status 1 or 2) for the
        /// same target outside the quick queues, system task names aside. Second table: for each
        /// target with non-quick servers, its execlimit and its count of running or cancelling jobs
        /// there, or NULL when there are none.
        /// </summary>
        private const string RUN_JOBS_QUERY = @"
/*
 * this statement returns two tables.
 * the first table is an ordered list of waiting jobs
 * the second table is a list of the number of jobs that should be started per queue
 */
" + QuickQueueNamesQuery + @"
/*
find all waiting jobs where the owners of those jobs
do not already have running queries in the same queue
the tuple as string thing is very nasty, but don't know an easier way to write it
ss2k does not have intersect or except
*/
select j.*
from (
	--all waiting jobs, and their users
	select cast(webservicesid as varchar(12))+'_'+target as idt,jobid  from jobs j1
	where j1.status = 0 
) a, jobs j
where a.idt not in (
	--users with jobs currently running in non-quick queues and the names of those queues
	select cast(webservicesid as varchar(12))+'_'+ target as idt from jobs j
	where j.status in (1,2) and 
    j.taskname not like '%__SYSTEM__%' and
	j.hostip not in (select * from @quickQueueNames)
) and a.jobid = j.jobid
and (outputtype = 'QUERY' or outputtype = 'HEARTBEAT')
order by j.vtimesubmit asc
/*
 * how many jobs to start per queue?
 */
select l.target as context, l.execlimit as exec_cap, r.executing as executing
from (
	select distinct s.target, s.execlimit
	from servers s
	where s.name not in (select * from @quickQueueNames)
) l left outer join (
	select distinct s.target, count(*) as executing
	from servers s, jobs j
	where s.name not in (select * from @quickQueueNames)
	and ( j.status = 1 or j.status = 2) --running or cancelling
	and s.name = j.hostip
	group by s.target, s.execlimit
) r on l.target = r.target
";

        /// <summary>
        /// Jobs still marked running when this worker is constructed are failed with a retry
        /// message. Cancelling jobs keep status 2 and get the cancelled message, so
        /// CancelJobsThread still picks them up.
        /// </summary>
        private const string initDBQuery = @"
update jobs 
set status = 4, 
message = 'Sorry, your job did not complete successfully.  Please try again.'
where status = 1

update jobs 
set status = 2,
message = 'Job cancelled.'
where status = 2
";

        private const int CYCLE_DELAY_SECONDS = 10;

        public override string ServiceName { get { return "Run Jobs Service"; } }
        public override string ServiceDescription { get { return "Executes non-quick query jobs."; } }
        public override int DefaultPanicMinutes { get { return 5; } }

        private SqlCommand rjqCom = new SqlCommand();
        /// <summary>
        /// Per target within one cycle, holds the WebServicesID of each user already started, so a
        /// user gets at most one new job per target per cycle.
        /// </summary>
        private System.Collections.Hashtable userAdded = new System.Collections.Hashtable();

        public RunJobsThread()
        {
            // The connection is opened, and initDB runs on this same command before its text is
            // replaced and prepared for the cycle query.
            con.Open();
            rjqCom.Connection = con;

            initDB();

            rjqCom.CommandText = RUN_JOBS_QUERY;
            rjqCom.Prepare();

        }

        private void initDB()
        {
            rjqCom.CommandText = initDBQuery;
            rjqCom.ExecuteNonQuery();
        }

        class RunningJobThread
        {
            /// <summary>
            /// A single instance is shared by all running job threads.
            /// </summary>
            private static edu.zennelor.Zaldetor.Jobs.ZaldetorJobs cj = new ZaldetorJobs();
            public Job job;
            /// <summary>
            /// Set only once the servers are found; KillJob cancels it when it is present.
            /// </summary>
            public DRStatement qObject;
            public Thread JobThread;

            public RunningJobThread(Job j)
            {
                job = j;
            }

            public void StartJobThread()
            {
                JobThread = new Thread( new ThreadStart( RunQuery ) );
                // RunningJobs is keyed by JobID. A job already present is not started a second
                // time, even if a later cycle returns it again. The thread object is created but
                // never started in that case. Job and cancel threads change the table too, so
                // every use of it holds its lock.
                lock (RunningJobs)
                {
                    if (RunningJobs.ContainsKey( job.JobID ))
                        return;
                    RunningJobs.Add(job.JobID, this);
                }
                JobThread.Start();
            }

            public void KillJob()
            {
                // Without a DRStatement there is nothing to stop, but the job is still completed
                // as cancelled in its own table.
                if (qObject != null)
                qObject.Cancel(null, null);
                cja.CompleteCancel(job.WebServicesID, job.JobID, "Job cancelled.", job.Created_Table);
            }

            private void RunQuery()
            {
                try
                {
                    Console.WriteLine("Starting " + job.JobID);
                    Server[] servers = null;
                    try
                    {
                        // servers[1] and servers[0] go to DRStatement in that order, and
                        // servers[1] goes to RunJob. A failure here fails the job with the
                        // exception message instead of running it.
                        servers = cj.getVirtualHostAndMyDBServer(job.WebServicesID, job.Target, job.Estimate);
                        qObject = new DRStatement(job, servers[1], servers[0], false, job.HostIP);
                    }
                    catch (Exception e)
                    {
                        try
                        {
                            edu.zennelor.Zaldetor.Jobs.ToughJobs.FailJob(0, job.WebServicesID, job.JobID, e.Message, job.Created_Table);
                        }
                        catch (Exception e1)
                        {
                            CJobsService.Log(e1.ToString(), System.Diagnostics.EventLogEntryType.Error);
                        }
                    }

                    try
                    {
                        // Errors from RunJob are swallowed; only errors outside these inner blocks
                        // reach Log.
                        if (servers != null && qObject != null)
                            cj.RunJob(job, servers[1], qObject);
                    }
                    catch { }
                }
                catch (Exception e)
                {
                    CJobsService.Log(e.ToString(), System.Diagnostics.EventLogEntryType.Error);
                }
                finally
                {
                    // The entry may already be gone if KillRunningJob removed it, hence the
                    // ContainsKey check.
                    lock (RunningJobs)
                        if (job != null && RunningJobs.ContainsKey(job.JobID))
                            RunningJobs.Remove(job.JobID);
                }
            }
        }

        static private ZaldetorJobs cj = new ZaldetorJobs();
        static private ZaldetorJobsAdmin cja = new ZaldetorJobsAdmin();
        static private System.Collections.Hashtable RunningJobs = new System.Collections.Hashtable();
        /// <summary>
        /// The entry is taken out under the lock and killed outside it, so other threads are not
        /// blocked during the cancel. A job not running in this process is looked up by id and
        /// completed as cancelled, and an unknown id does nothing.
        /// </summary>
        public static void KillRunningJob(long jobid)
        {
            try
            {
                RunningJobThread j;
                lock (RunningJobs)
                {
                    j = (RunningJobThread)RunningJobs[jobid];
                    RunningJobs.Remove(jobid);
                }
                if (j != null)
                {
                    j.KillJob();
                }
                else
                {
                    Job[] jj = cj.FindJob(ID.SERVICE_ID, "jobid = " + jobid);
                    if (jj == null || jj.Length == 0)
                        return;
                    cja.CompleteCancel(jj[0].WebServicesID, jobid, "Job cancelled.", jj[0].Created_Table);
                }
            }
            catch (Exception e)
            {
                CJobsService.Log(e.ToString(), System.Diagnostics.EventLogEntryType.Error);
            }
        }

        protected override void Run()
        {
            while (true)
            {
                try
                {
                    // Sleeps first and then calls CycleComplete, so the state read in this cycle
                    // decides whether jobs start now.
                    Thread.Sleep(CYCLE_DELAY_SECONDS * 1000);
                    CycleComplete();
                    if (State == CJobsDBState.OK)
                    {
                        DataSet ds = BatchAdminQuery(rjqCom);
                        Console.WriteLine("PASS");
                        DataTable targetLimits = ds.Tables[1];
                        Job[] ja = edu.zennelor.Zaldetor.Util.DataConverter.dataTable2Job(ds.Tables[0]);
                        if (ds.Tables[0].Rows.Count != 0)
                        {
                            string context;
                            int running, exec_cap;
                            int jobsStarted;
                            int start;

                            // Example: exec_cap 5 and executing 3 give start 2. The oldest jobs
                            // for that target are walked and at most 2 are started, skipping any
                            // later job of a user already started here. A NULL executing counts as
                            // 0, and a start of 0 or below starts nothing for that target.
                            foreach (DataRow dr_ in targetLimits.Rows)
                            {
                                // Targets match case-insensitively because both sides are
                                // upper-cased.
                                context = dr_[CONTEXT].ToString().ToUpper();
                                jobsStarted = 0;
                                exec_cap = (int)dr_[EXEC_CAP];
                                running = dr_[EXECUTING] is DBNull ? 0 : (int)dr_[EXECUTING];
                                start = exec_cap - running;

                                if (start >= 1) //if theres room to execute the job
                                {
                                    userAdded.Clear();
                                    for (int i = 0; i < ja.Length; i++)
                                    {
                                        if (jobsStarted >= start)
                                            break;
                                        if (ja[i].Target.ToUpper() == context && !userAdded.ContainsKey(ja[i].WebServicesID)) //if the context of the job matches the name of the context
                                        {
                                            // A job already in RunningJobs is not started again,
                                            // yet it still counts toward jobsStarted and marks its
                                            // user.
                                            new RunningJobThread(ja[i]).StartJobThread();
                                            userAdded.Add(ja[i].WebServicesID, null);
                                            jobsStarted++;
                                        }
                                    }
                                }
                            }
                        } //end count != 0
                    } //end OK if
                }
                catch (Exception e)
                {
                    // Any error ends only this cycle; the loop carries on after the next sleep.
                    CJobsService.Log(e.ToString(), System.Diagnostics.EventLogEntryType.Error);
                }
            }
        }

        protected override void Halt()
        {
        }
    }

    //this thread loads 'running' jobs that aren't updating, indicating an
    //error, and changes their status to failed, and also cancels old jobs
    //that are still running.
    public class JobCleanThread : CJobsDBThread
    {
        /// <summary>
        /// The first update fails jobs in any non-final status (0, 1 or 2) on a lowest-queue server
        /// that were submitted more than 60 minutes ago. The second sets running jobs on every
        /// other server to cancelling once the minutes since timestart exceed that server's queue
        /// plus 60, and CancelJobsThread then handles them. Example: with queue 30, a job started
        /// 91 minutes ago is marked and one started 90 minutes ago is not.
        /// </summary>
        private const string MAID_QUERY = @"
update jobs
set [status] = 4, [message] = 'Job failed', timeend = getdate()
where jobid in (
	select jobid from
	(
	  select name --all quick queue names
	  from servers s1, (
		--quick queues
		select target, min(queue) as queue from servers
		group by target
	  ) tmp
	  where tmp.queue = s1.queue and tmp.target = s1.target
	) qq, jobs j
	where
	 ([status] = 0 or [status] = 1 or [status] = 2) and --non final states
	qq.name = j.hostip --jobs in quick queues
	and datediff(mi, timesubmit, getdate()) > 60 --jobs not yet finished, over an hour
)
update jobs
set [status] = 2 --cancelling
where jobid in (
    select j.jobid
    from servers s2, jobs j
    where s2.name not in ( -- non quick queues
              select name from (--names of quick queues
		    --quick queues
		    select target, min(queue) as queue from servers
		    group by target
	      ) tmp, servers s1
	      where tmp.queue = s1.queue and tmp.target = s1.target
    )
    and j.[status] = 1 -- running
    and j.hostip = s2.name -- in a non-quick queue
    and datediff(mi, j.timestart, getdate()) > (s2.queue + 60) --an hour past their timeout
)
";

        private const int CYCLE_DELAY_SECONDS = 1800; //30 minutes

        public override string ServiceName { get { return "Job Cleanup Service"; } }
        public override string ServiceDescription { get { return "Sets status of orphaned jobs to failed."; } }
        public override int DefaultPanicMinutes { get { return 60; } }

        private SqlCommand mCom = new SqlCommand();

        public JobCleanThread()
        {
            con.Open();
            mCom.Connection = con;
            mCom.CommandText = MAID_QUERY;
            mCom.Prepare();
        }

        protected override void Run()
        {
            while (true)
            {
                try
                {
                    // The query runs before the first sleep. The state checked is the one read by
                    // the previous cycle's CycleComplete, or OK on the first pass.
                    if (State == CJobsDBState.OK)
                    {
                        mCom.ExecuteNonQuery();
                        Console.WriteLine("JobCleanThread completed successfully");
                    }
                }
                catch (Exception e)
                {
                    CJobsService.Log(e.ToString(), System.Diagnostics.EventLogEntryType.Error);
                }

                // Wrapped even though CycleComplete catches its own errors, so nothing here can
                // skip the sleep or end the loop.
                try { CycleComplete(); }
                catch { }

                // 30 minutes pass between runs, against the 60 panic minutes written to
                // servicestatus.
                Thread.Sleep(CYCLE_DELAY_SECONDS * 1000);
            }
        }

        protected override void Halt()
        {
        }

    }

    /// <summary>
    /// a thread to cancel jobs with the cancelling state
    /// </summary>
    public class CancelJobsThread : CJobsDBThread
    {

        private const string CANCEL_JOBS_QUERY = @"
select jobid from jobs where status = 2
";

        private const int CYCLE_DELAY_SECONDS = 15;

        public override string ServiceName { get { return "Cancel Jobs Service"; } }
        public override string ServiceDescription { get { return "Picks up jobs in the cancelling state and tries to cancel them."; } }
        public override int DefaultPanicMinutes { get { return 5; } }

        private SqlCommand cjqCom = new SqlCommand();

        public CancelJobsThread()
        {
            con.Open();
            cjqCom.Connection = con;
            cjqCom.CommandText = CANCEL_JOBS_QUERY;
            cjqCom.Prepare();
        }

        static private ZaldetorJobs cj = new ZaldetorJobs();
        static private ZaldetorJobsAdmin cja = new ZaldetorJobsAdmin();
        static private ZaldetorUsers cu = new ZaldetorUsers();
        /// <summary>
        /// One short-lived thread per job id per cycle. It is not kept anywhere, so HaltThread does
        /// not stop it.
        /// </summary>
        class CancellingJobThread
        {
            public long jobid;
            public CancellingJobThread(long jobid)
            {
                this.jobid = jobid;
            }

            public void StartThread()
            {
                Thread t = new Thread(new ThreadStart(CancelJob));
                t.Start();
            }

            private void CancelJob()
            {
                try
                {
                    RunJobsThread.KillRunningJob(jobid);
                }
                catch (Exception e)
                {
                    CJobsService.Log(e.ToString(), System.Diagnostics.EventLogEntryType.Error);
                }
            }
        }

        protected override void Run()
        {
            while (true)
            {
                try
                {
                    Thread.Sleep(CYCLE_DELAY_SECONDS * 1000);
                    // Here CycleComplete runs after the work, so this check uses the state from
                    // the previous cycle.
                    if (State == CJobsDBState.OK)
                    {
                        DataSet ds = BatchAdminQuery(cjqCom);
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            // jobid is read as a 64-bit value; any other column type fails the
                            // cast and ends this cycle.
                            Int64 jobid = (Int64)dr[0];
                            Job[] ja = cj.FindJob(ID.SERVICE_ID, "jobid = " + jobid);
                            // Ids that are no longer found are skipped.
                            if (ja == null || ja.Length == 0)
                                continue;
                            try
                            {
                                Console.WriteLine("completing cancel for " + ja[0].JobID);
                                // CompleteCancel is called here with a null table. Its errors are
                                // logged, and the kill below still starts.
                                cja.CompleteCancel(ja[0].WebServicesID, jobid, "Transferred cancel request.", null);
                            }
                            catch (Exception e)
                            {
                                CJobsService.Log(e.ToString(), System.Diagnostics.EventLogEntryType.Error);
                            }
                            // KillRunningJob then runs on its own thread. It stops the job if
                            // RunJobsThread in this process is running it and completes the cancel
                            // otherwise.
                            new CancellingJobThread(jobid).StartThread();
                        }
                    }
                    // If anything above throws, CycleComplete is skipped for this cycle.
                    CycleComplete();
                }
                catch (Exception e)
                {
                    CJobsService.Log(e.ToString(), System.Diagnostics.EventLogEntryType.Error);
                }
            }
        }

        protected override void Halt()
        {
        }


    }
}
