using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using edu.zennelor.Zaldetor.Jobs;

namespace edu.zennelor.Zaldetor.Util {
	/// <summary>
	/// Runs a queued job's modified query, batch by batch, on the virtual host. A batch that
	/// FilterPower marked with its INTO comment puts its rows into that table of the user's MyDB.
	/// </summary>
	public class DRStatement : QueryObject {

		private Server myDB;
		private bool keepResults;
		private string hostIP;
		private SqlCommand command;

		/// <summary>
		/// keepResults: rows of batches without an INTO are also kept in dataSet. hostIP is the
		/// name of the server the job was queued for (jobs.hostip).
		/// </summary>
		public DRStatement(Job job, Server mydb, Server virtualHost, bool keepResults, string hostIP) {
			this.job = job;
			this.myDB = mydb;
			this.VirtualHost = virtualHost;
			this.keepResults = keepResults;
			this.hostIP = hostIP;
			this.cString = virtualHost.CString;
			// The job's estimate is its queue, the time limit in minutes.
			this.TimeOut = job.Estimate * 60 * 1000;
		}

		/// <summary>
		/// Runs the batches on a thread of their own and waits for it. A cancel or the timeout
		/// interrupts the wait; Run then returns with cancelled and Error set.
		/// </summary>
		public override void Run() {
			mainThread = Thread.CurrentThread;
			queryThread = new Thread(new ThreadStart(RunBatches));
			base.Run();
			try {
				queryThread.Start();
				queryThread.Join();
			} catch (ThreadInterruptedException) {
			} finally {
				TimeoutTimer.Stop();
			}
		}

		public override void Cancel(object state, System.Timers.ElapsedEventArgs args) {
			StopCommand();
			base.Cancel(state, args);
		}

		public override void TimerCancel(object state, System.Timers.ElapsedEventArgs args) {
			StopCommand();
			base.TimerCancel(state, args);
		}

		/// <summary>
		/// Stops the running statement on its server before QueryObject aborts the query thread.
		/// </summary>
		private void StopCommand() {
			try { if (command != null) command.Cancel(); }
			catch { }
		}

		private void RunBatches() {
			dataSet = new DataSet();
			try {
				foreach (string batch in job.ModifiedQuery.Split(FilterPower.QUERY_SEPARATOR)) {
					if (batch.Trim().Length == 0) { continue; }
					using (SqlConnection con = new SqlConnection(cString)) {
						con.Open();
						command = new SqlCommand(batch, con);
						command.CommandTimeout = 0;
						using (SqlDataReader reader = command.ExecuteReader()) {
							if (FilterPower.GetSelectIntoTable(batch) != null) {
								IntoMyDB(reader, FilterPower.GetSelectIntoTable(batch));
							} else if (keepResults) {
								DataTable t = new DataTable();
								t.Load(reader);
								dataSet.Tables.Add(t);
								Rows += t.Rows.Count;
							} else {
								while (reader.Read()) { Rows++; }
							}
						}
					}
				}
				IsComplete = true;
			} catch (Exception e) {
				// A cancel has already set Error.
				if (Error == null) { Error = e; }
			}
		}

		/// <summary>
		/// Creates the table (catalog.user.name, named by its last part) in MyDB from the
		/// result's column types and bulk copies the rows into it.
		/// </summary>
		private void IntoMyDB(SqlDataReader reader, string into) {
			string table = into.Substring(into.LastIndexOf('.') + 1).Trim().Trim(new char[] { '[', ']' });
			string ddl = "";
			DataTable schema = reader.GetSchemaTable();
			foreach (DataRow col in schema.Rows) {
				string type = MyDBColumnType(col["DataTypeName"].ToString());
				int size = (int)col["ColumnSize"];
				if (type.ToLower().IndexOf("char") > -1 || type.ToLower().IndexOf("binary") > -1) {
					type += (size <= 0 || size > 8000) ? "(max)" : "(" + size + ")";
				}
				ddl += (ddl.Length == 0 ? "" : ", ") + "[" + col["ColumnName"] + "] " + type;
			}

			using (SqlConnection con = new SqlConnection(myDB.CString)) {
				con.Open();
				new SqlCommand("create table [" + table + "] (" + ddl + ")", con).ExecuteNonQuery();
				CreatedTable = table;
				SqlBulkCopy copy = new SqlBulkCopy(con);
				copy.DestinationTableName = "[" + table + "]";
				copy.BulkCopyTimeout = 0;
				long before = Rows;
				copy.NotifyAfter = 1;
				copy.SqlRowsCopied += delegate(object sender, SqlRowsCopiedEventArgs e) { Rows = before + e.RowsCopied; };
				copy.WriteToServer(reader);
				copy.Close();
			}
		}
	}
}
