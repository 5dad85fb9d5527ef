/*
 * Base for a running job query that can be stopped by a timeout or on request. Run starts a
 * one-shot timer of TimeOut milliseconds whose handler, TimerCancel, records a timeout error and
 * calls doCancel. Cancel does the same but keeps any error already set. doCancel sets cancelled,
 * reports the cancellation for job, interrupts mainThread and aborts queryThread, so job and both
 * threads must be set for each step to act.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO.Compression;
using System.Timers;
using System.Threading;
using edu.zennelor.Zaldetor.Users;
using edu.zennelor.Zaldetor.Servers;
using edu.zennelor.Zaldetor.Jobs;


namespace edu.zennelor.Zaldetor.Util {
	public abstract class QueryObject {

        internal int MemLimit = ID.QUERY_MEM_CAP;
        public int QueryMemoryLimit { get { return MemLimit; } }
        
		protected bool IsComplete;
		public int TimeOut;
		public Exception Error;
		public System.Data.DataSet dataSet;
		public long Rows;
		public Server VirtualHost;
		public string CreatedTable;
		public bool cancelled;
		internal System.Timers.Timer TimeoutTimer;

        internal ZaldetorJobsAdmin jAdmin = new ZaldetorJobsAdmin();
		internal Job job;
        internal long serviceID = ID.SERVICE_ID;
		internal string cString;
		internal Thread queryThread;
		internal Thread mainThread;

        public virtual void Run() {
            
            // A TimeOut of zero or less makes the timer constructor throw ArgumentException.
            TimeoutTimer = new System.Timers.Timer(TimeOut);
            TimeoutTimer.Elapsed += new System.Timers.ElapsedEventHandler(TimerCancel);        
            TimeoutTimer.AutoReset=false;
            TimeoutTimer.Enabled = true;
            TimeoutTimer.Start(); 
        }

        public virtual void TimerCancel(System.Object state, System.Timers.ElapsedEventArgs args) {
            Error = new TimeoutException("Query exceeds queue time.  Please revise your query or use a longer queue.");
            doCancel();
        }

        public virtual void Cancel(System.Object state, System.Timers.ElapsedEventArgs args) {
            if(Error == null) { Error = new TimeoutException("Cancellation complete."); }            
            doCancel();
        }

        /// <summary>
        /// Each step has its own try, so a failing report or thread call does not stop the steps
        /// after it.
        /// </summary>
        private void doCancel() {
            cancelled = true;
            try {
                jAdmin.CompleteCancel(job.WebServicesID, job.JobID, Error.Message, job.Created_Table);
            } catch {}

            try { mainThread.Interrupt(); }
            catch { }

            try { queryThread.Abort(); }
            catch { }

        }

        /// <summary>
        /// True when the job's estimate equals the smallest queue listed for its target; quotes in
        /// the target are doubled first.
        /// </summary>
        protected bool IsQuick() {
            string target = job.Target == null ? null : job.Target.Replace("'", "''");
            string q = "select min(queue) from servers where target like '" + target + "'";
            int minQueue = (int) SqlFactory.scalar( q );
            return (minQueue == job.Estimate);
        }

        /// <summary>
        /// Any type name starting with DECIMAL in any case, such as decimal(18,4), maps to real;
        /// other names pass through unchanged.
        /// </summary>
        protected string MyDBColumnType(string TypeName) {
		
			if(TypeName.ToUpper().StartsWith("DECIMAL")) { return "real"; }
			return TypeName;
		}

	}

}
