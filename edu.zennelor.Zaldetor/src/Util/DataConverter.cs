/*
 * Converts query results into arrays of the program's record types and writes results out as
 * comma-separated text. Each dataSet2 and dataTable2 method makes one object per row, walks the
 * columns and picks a field by the lower-cased column name in a switch. Columns whose value prints
 * as empty, DBNull included, are skipped and unknown names are ignored, so those fields keep the
 * values a new object starts with. Numbers and dates are read with Parse, so a malformed value
 * throws and ends the whole conversion. dataSet2CSVwriter produces the text for files and HTTP
 * responses, while reader2CSVFile streams a SqlDataReader without loading a DataSet.
 */
using System;
using System.Data;
using System.IO;
using System.Collections;
using System.Web;

namespace edu.zennelor.Zaldetor.Util
{
	/// <summary>
	/// returns a formatted csv file from a DataSet
	/// </summary>
	public class DataConverter
	{
		public const string VERSION = "$Revision: 132245 $";

		public static Filter[] dataSet2Filter(DataSet dataSet)
		{
			// Every table in the set is walked, so the array holds the rows of them all.
			Filter[] filters = new Filter[rowCount(dataSet)];
			// count runs across all tables, so the rows of the second table follow those of the
			// first in the array.
			int count = 0;
			foreach(DataTable table in dataSet.Tables)
			{
				foreach(DataRow row in table.Rows)
				{
					// A fresh Filter per row, so a skipped column leaves that field at the
					// Filter's own default, not at the previous row's value.
					Filter filter = new Filter();
					foreach(DataColumn column in table.Columns)
					{
						// DBNull.Value prints as an empty string, so NULL columns drop out here
						// just like empty text.
						if(row[column] != null && row[column].ToString().Length > 0)
						{
							string columnName = column.ColumnName.ToLower();
							// Lower-casing makes the match case-insensitive: MatchThis and
							// MATCHTHIS both land in the first case.
							switch (columnName)
							{
								case "matchthis":
									filter.MatchThis = row[column].ToString();
									break;
								case "replacewith":
									filter.ReplaceWith = row[column].ToString();
									break;
								case "target":
									filter.Target = row[column].ToString();
									break;
								case "queue":
									// int.Parse uses the current culture and throws
									// FormatException on text such as "1.5", ending the conversion
									// with no partial result.
									filter.Queue = int.Parse(row[column].ToString());
									break;
								case "caseinsensitive":
									// bool.Parse accepts only "True" or "False" in any case, with
									// surrounding spaces allowed. A bit column prints as one of
									// these, but a stored "1" would throw.
									filter.CaseInsensitive = bool.Parse(row[column].ToString());
									break;
								case "failonmatch":
									filter.FailOnMatch = bool.Parse(row[column].ToString());
									break;
							}
						}
					}
					// The array was sized by rowCount, so each row gets exactly one slot and none
					// is left null.
					filters[count++] = filter;
				}
			}
			return filters;
		}

		/// <summary>
		/// Total rows over all tables, used to size the arrays. Tables of 3 and 2 rows give 5; a
		/// set with no rows gives 0 and so an empty array.
		/// </summary>
		private static int rowCount(DataSet dataSet)
		{
			int n = 0;
			foreach (DataTable table in dataSet.Tables)
				n += table.Rows.Count;
			return n;
		}

		/// <summary>
		/// Several column names differ from the field names: password fills Pass, usr fills User,
		/// cat fills Catalog and privs fills Priv.
		/// </summary>
		public static Server[] dataSet2Server(DataSet dataSet)
		{
			// Sized from every table, as in dataSet2Filter.
			Server[] servers = new Server[rowCount(dataSet)];
			int count = 0;
			foreach(DataTable table in dataSet.Tables)
			{
				foreach(DataRow row in table.Rows)
				{
					Server server = new Server();
					foreach(DataColumn column in table.Columns)
					{
						if(row[column] != null && row[column].ToString().Length > 0)
						{
							string columnName = column.ColumnName.ToLower();
							switch (columnName)
							{
								case "cstringextra":
									server.CStringExtra = row[column].ToString();
									break;
								case "password":
									server.Pass = row[column].ToString();
									break;
								case "queue":
									server.Queue = int.Parse(row[column].ToString());
									break;
								case "target":
									server.Target = row[column].ToString();
									break;
								case "usr":
									server.User = row[column].ToString();
									break;
								case "host":
									server.Host = row[column].ToString();
									break;
								case "cat":
									server.Catalog = row[column].ToString();
									break;
								case "name":
									server.Name = row[column].ToString();
									break;
								case "execlimit":
									server.ExecLimit = int.Parse(row[column].ToString());
									break;
								case "privs":
									server.Priv = row[column].ToString();
									break;
								case "rank":
									server.Rank = int.Parse(row[column].ToString());
									break;
								case "type":
									server.Type = int.Parse(row[column].ToString());
									break;
							}
						}
					}
					servers[count++] = server;
				}
			}
			return servers;
		}

        /// <summary>
        /// Reads the full account row, including pwencrypted, createdby, lastmodified and the mydb
        /// columns that dataSet2CJUser ignores.
        /// </summary>
        public static User[] dataSet2User(DataSet dataSet)
        {
            // Sized from every table, as in dataSet2Filter.
            User[] users = new User[rowCount(dataSet)];
            int count = 0;
            foreach (DataTable table in dataSet.Tables)
            {
                foreach (DataRow row in table.Rows)
                {
                    User user = new User();
                    foreach (DataColumn column in table.Columns)
                    {
                        if (row[column] != null && row[column].ToString().Length > 0)
                        {
                            string columnName = column.ColumnName.ToLower();
                            switch (columnName)
                            {
                                case "gvisible":
                                    // The cast unboxes the value directly, so the column must hold
                                    // a bool, as a SQL bit does; any other type throws
                                    // InvalidCastException instead of being parsed.
                                    user.GVisible = (bool)row[column];
                                    break;
                                case "userid":
                                    user.UserID = row[column].ToString();
                                    break;
                                case "name":
                                    user.Name = row[column].ToString();
                                    break;
                                case "email":
                                    user.Email = row[column].ToString();
                                    break;
                                case "pwencrypted":
                                    user.PWEncrypted = row[column].ToString();
                                    break;
                                case "webservicesid":
                                    // Parsed as a long, matching the BigInt @WebServicesID
                                    // parameter in JobUsers.
                                    user.WebServicesID = long.Parse(row[column].ToString());
                                    break;
                                case "privileges":
                                    user.Privileges = row[column].ToString();
                                    break;
                                case "timecreated":
                                    // The date goes through ToString and DateTime.Parse, both
                                    // under the current culture, and the default ToString format
                                    // has no fractional seconds, so only whole seconds survive.
                                    user.TimeCreated = System.DateTime.Parse(row[column].ToString());
                                    break;
                                case "createdby":
                                    user.CreatedBy = long.Parse(row[column].ToString());
                                    break;
                                case "emaillevel":
                                    user.EmailLevel = int.Parse(row[column].ToString());
                                    break;
                                case "mydbhost":
                                    user.MyDBHost = row[column].ToString();
                                    break;
                                case "mydbname":
                                    user.MyDBName = row[column].ToString();
                                    break;
                                case "mydbminsize":
                                    user.MyDBMinSize = int.Parse(row[column].ToString());
                                    break;
                                case "mydbmaxsize":
                                    user.MyDBMaxSize = int.Parse(row[column].ToString());
                                    break;
                                case "lastmodified":
                                    user.LastModified = System.DateTime.Parse(row[column].ToString());
                                    break;
                            }
                        }
                    }
                    users[count++] = user;
                }
            }
            return users;
        }

        // For ZaldetorJobs
        public static CJUser[] dataSet2CJUser(DataSet dataSet)
        {
            // Sized from every table, as in dataSet2Filter.
            CJUser[] users = new CJUser[rowCount(dataSet)];
            // Maps a smaller column set than dataSet2User, so a CJUser never gets a password,
            // creator, host or database name from here.
            int count = 0;
            foreach (DataTable table in dataSet.Tables)
            {
                foreach (DataRow row in table.Rows)
                {
                    CJUser user = new CJUser();
                    foreach (DataColumn column in table.Columns)
                    {
                        if (row[column] != null && row[column].ToString().Length > 0)
                        {
                            string columnName = column.ColumnName.ToLower();
                            switch (columnName)
                            {
                                case "gvisible":
                                    user.GVisible = (bool)row[column];
                                    break;
                                case "userid":
                                    // Only this converter trims userid; leading and trailing
                                    // blanks are removed here but kept by dataSet2User.
                                    user.UserID = row[column].ToString().Trim();
                                    break;
                                case "name":
                                    user.Name = row[column].ToString();
                                    break;
                                case "email":
                                    user.Email = row[column].ToString();
                                    break;
                                case "webservicesid":
                                    user.WebServicesID = long.Parse(row[column].ToString());
                                    break;
                                case "privileges":
                                    user.Privileges = row[column].ToString();
                                    break;
                                case "timecreated":
                                    user.TimeCreated = System.DateTime.Parse(row[column].ToString());
                                    break;
                                case "emaillevel":
                                    user.EmailLevel = int.Parse(row[column].ToString());
                                    break;
                            }
                        }
                    }
                    users[count++] = user;
                }
            }
            return users;
        }


		//Writes a CSV file from a dataset
		public static void dataSet2CSVFile(DataSet dataSet, String file)
		{
			// CreateText writes UTF-8 and replaces any existing file at that path.
			StreamWriter writer = File.CreateText(file);
			try 
			{
				dataSet2CSVwriter(dataSet,writer);
				// a failure to write the tail of the file is raised here, not swallowed below
				writer.Flush();
			}
			finally 
			{
				// Each close is guarded on its own so a failure closing the writer (which flushes it)
				// still lets the stream close, and no close error hides the original exception.
				try { writer.Close();}
				catch {}
				try { writer.BaseStream.Close(); }
				catch {}
			}
		}

		//Writes a CSV file from a DataSet given a writer
		public static void dataSet2CSVwriter(DataSet dataSet, TextWriter writer)
		{
			// Each table becomes a header line that starts with "# " and lists the captions,
			// followed by one line per row. Columns a,b with rows (1,x) and (2,NULL) give "#
			// a,b\n1,x\n2,null\n". After the last table "\n  " is written. Values go out as they
			// are, without quoting, and the writer is left open for the caller.
			bool firstColumn = true;
			foreach (DataTable table in dataSet.Tables)
			{

				// Reset for each table so its header does not start with a comma.
				firstColumn = true;
				writer.Write("# ");

				//Write out header row containing the names of the columns in the
				// first row of the table. note default names are "columnN"
				foreach(DataColumn column in table.Columns)
				{
					if(firstColumn)
					{
						firstColumn = false;
					}
					else
					{
						writer.Write(",");
					}
					// Caption falls back to the column name when none has been set.
					writer.Write(column.Caption);
				}
				foreach (DataRow row in table.Rows)
				{
					// Each row begins with the newline that ends the line before it, so no line
					// ends with a trailing comma.
					firstColumn = true;
					writer.Write("\n");
					foreach(DataColumn column in table.Columns)
					{
						if(row[column] != null)
						{
							if(firstColumn)
							{
								firstColumn = false;
							}
							else
							{
								writer.Write(",");
							}
							String str = null;
							
							//Special case for writing out binary data in HEX notation
							if (column.DataType == typeof(Byte[]))
							{
								// A byte[] column is written as hex text via HexEncoding rather
								// than the type name that ToString would print.
								str = HexEncoding.ToString((Byte[])row[column]);
							}
							else
							{
							str = (row[column]).ToString();
							}
							//Kind of tricky... We're not using "\N" any more
							//because of the csv comment "\-Specials"
							if(str.Length == 0)
							{
								// An empty value, DBNull included, is written as the word null so
								// that the field is not blank.
								str = "null";
							}
							writer.Write(str);
						}
					}
				}
				// Ends the table's last row, or its header when the table has no rows.
				writer.Write("\n");
			}
			writer.Write("\n  ");

		}

		/// <summary>
		/// Streams a reader to CSV. The header is written only once the first row is read, so an
		/// empty result yields an empty file. The reader and the file are closed in any case.
		/// </summary>
		public static void reader2CSVFile(System.Data.SqlClient.SqlDataReader reader, String file)
		{
			StreamWriter writer = File.CreateText(file);
			bool firstRow = true;
			try {
			
				//Write out header row containing the names of the columns in the
				// first row of the table. note default names are "columnN"
				while ( reader.Read() ) {
					if (firstRow) {
						// Header names come from the reader's columns joined with commas, without
						// the "# " prefix that dataSet2CSVwriter puts on its headers.
						for (int i = 0; i < reader.FieldCount; i++){
							string name = reader.GetName(i).ToString();
							// An unnamed result column, such as an expression with no alias, has
							// an empty name and is written as null.
							if (name.Length == 0) {
								name = "null";
							}

							writer.Write(name);
							if ( i < reader.FieldCount-1) {
								writer.Write(",");
							}
						}
						firstRow = false;
					}
				
					// Each row starts with a newline, so the file ends right after the last value,
					// with no trailing newline.
					writer.Write("\n");
					for (int i = 0; i < reader.FieldCount; i++){
						String str = null;
						//Special case for writing out binary data in HEX notation
						if (reader.GetDataTypeName(i).ToLower() == "binary")
						{
							str = HexEncoding.ToString((byte[])reader.GetValue(i));
						}
						else
						{
							// GetValue returns DBNull for NULL, which prints as an empty string
							// and so becomes null below.
							str = reader.GetValue(i).ToString();
						}
						//Kind of tricky... We're not using "\N" any more
						//  because of the csv comment "\-Specials"
						if(str.Length == 0)
						{
							str = "null";
						}
						
						writer.Write(str);

						if (i < reader.FieldCount-1)
						{
							writer.Write(",");
						}
					}
				}
			} finally {
				// The reader is closed before the writer.
				reader.Close();
				writer.Close();
			}
		}

		/// <summary>
		/// Writes to the response's text output in the same format used for files; nothing here
		/// sets headers or ends the response. Unlike the other methods it is an instance method, so
		/// a DataConverter must be created to call it.
		/// </summary>
		public void dataSet2Response(DataSet dataSet, HttpResponse res)
		{
			dataSet2CSVwriter(dataSet,res.Output);
		}

		/// <summary>
		/// Converts a single table, so the array is sized from that table's rows alone.
		/// </summary>
		public static Job[] dataTable2Job(DataTable table)
		{
			Job[] jobs = new Job[table.Rows.Count];
			int count = 0;
			foreach(DataRow row in table.Rows)
			{
				Job job = new Job();
				foreach(DataColumn column in table.Columns)
				{
					if(row[column] != null && row[column].ToString().Length > 0)
					{
						string columnName = column.ColumnName.ToLower();
						switch (columnName)
						{
							case "jobid":
								job.JobID = long.Parse(row[column].ToString());
								break;
							case "estimate":
								job.Estimate = int.Parse(row[column].ToString());
								break;
							case "rows":
								job.Rows = long.Parse(row[column].ToString());
								break;
							case "webservicesid":
								job.WebServicesID = long.Parse(row[column].ToString());
								break;
							case "timesubmit":
								job.TimeSubmit = DateTime.Parse(row[column].ToString());
								break;
							case "timestart":
								job.TimeStart = DateTime.Parse(row[column].ToString());
								break;
							case "timeend":
								job.TimeEnd = DateTime.Parse(row[column].ToString());
								break;
							case "sendemail":
								// sendemail and status are unboxed with a cast, so the column must
								// hold a 32-bit int; a smallint or bigint column throws
								// InvalidCastException. autocomplete below is parsed from text
								// instead and accepts any integer column.
								job.SendEmail = (int) row[column];
								break;
							case "status":
								job.Status = (int) row[column];
								break;
							case "autocomplete":
								job.AutoComplete = int.Parse(row[column].ToString());
								break;
							case "taskname":
								job.TaskName = row[column].ToString();
								break;
							case "outputloc":
								job.OutputLoc = row[column].ToString();
								break;
							case "target":
								job.Target = row[column].ToString();
								break;
							case "hostip":
								job.HostIP = row[column].ToString();
								break;
							case "message":
								job.Message = row[column].ToString();
								break;
							case "query":
								job.Query = row[column].ToString();
								break;
							case "modifiedquery":
								job.ModifiedQuery = row[column].ToString();
								break;
							case "outputtype":
								job.OutputType = row[column].ToString();
								break;
							case "params":
								job.Params = row[column].ToString();
								break;
							case "created_table":
								job.Created_Table = row[column].ToString();
								break;
						}
					}
				}
				jobs[count++] = job;
			}
			return jobs;
		}

		public static CJServer[] dataTable2CJServer(DataTable table)
		{
			CJServer[] servers = new CJServer[table.Rows.Count];
			int count = 0;
			foreach(DataRow row in table.Rows)
			{
				CJServer server = new CJServer();
				foreach(DataColumn column in table.Columns)
				{
					if(row[column] != null && row[column].ToString().Length > 0)
					{
						string columnName = column.ColumnName.ToLower();
						switch (columnName)
						{
							case "name":
								server.Name = row[column].ToString();
								break;
							case "timeout":
								server.TimeOut = int.Parse(row[column].ToString());
								break;
							case "context":
								server.Context = row[column].ToString();
								break;
							case "dbuser":
								server.DBUser = row[column].ToString();
								break;
							case "dbpw":
								server.DBPw = row[column].ToString();
								break;
							case "dbmachine":
								server.DBMachine = row[column].ToString();
								break;
							case "dbcatalog":
								server.DBCatalog = row[column].ToString();
								break;
							case "execcap":
								server.ExecCap = int.Parse(row[column].ToString());
								break;
							case "gpriv":
								// as string yields null rather than throwing when the value is not
								// text, so a non-string gpriv leaves GPriv null.
								server.GPriv = row[column] as string;
								break;
						}
					}
				}
				servers[count++] = server;
			}
			return servers;
		}

		public static CJJob[] dataTable2CJJob(DataTable table)
		{
			CJJob[] jobs = new CJJob[table.Rows.Count];
			int count = 0;
			foreach(DataRow row in table.Rows)
			{
				CJJob job = new CJJob();
				foreach(DataColumn column in table.Columns)
				{
					if(row[column] != null && row[column].ToString().Length > 0)
					{
						string columnName = column.ColumnName.ToLower();
						switch (columnName)
						{
							case "jobid":
								job.JobID = long.Parse(row[column].ToString());
								break;
							case "queue":
								job.Queue = int.Parse(row[column].ToString());
								break;
							case "rows":
								job.Rows = long.Parse(row[column].ToString());
								break;
							case "webservicesid":
								job.WebServicesID = long.Parse(row[column].ToString());
								break;
							case "timesubmit":
								job.TimeSubmit = DateTime.Parse(row[column].ToString());
								break;
							case "timestart":
								job.TimeStart = DateTime.Parse(row[column].ToString());
								break;
							case "timeend":
								job.TimeEnd = DateTime.Parse(row[column].ToString());
								break;
							case "status":
								// As in dataTable2Job, status must come from a 32-bit int column.
								job.Status = (int) row[column];
								break;
							case "taskname":
								job.TaskName = row[column].ToString();
								break;
							case "outputloc":
								job.OutputLoc = row[column].ToString();
								break;
							case "context":
								job.Context = row[column].ToString();
								break;
							case "error":
								job.Error = row[column].ToString();
								break;
							case "query":
								job.Query = row[column].ToString();
								break;
							case "type":
								job.Type = row[column].ToString();
								break;
						}
					}
				}
				jobs[count++] = job;
			}
			return jobs;
		}

		public static Job[] dataSet2Job(DataSet dataSet)
		{
			// Uses only the first table, ignoring the rest; a set with no tables throws
			// IndexOutOfRangeException.
			return dataTable2Job(dataSet.Tables[0]);
		}

		/// <summary>
		/// Sized from every table, as in dataSet2Filter.
		/// </summary>
		public static Group[] dataSet2Group(DataSet dataSet)
		{
			//get all groups
			int tableCount = 0;
			// Sums the rows of every table to size the array, the same total rowCount gives.
			foreach(DataTable table in dataSet.Tables)
			{
				tableCount += table.Rows.Count;
			}
			Group[] groups = new Group[tableCount];
			int count = 0;
			foreach(DataTable table in dataSet.Tables)
			{
				foreach(DataRow row in table.Rows)
				{
					Group group = new Group();
					foreach(DataColumn column in table.Columns)
					{
						if(row[column] != null && row[column].ToString().Length > 0)
						{
							string columnName = column.ColumnName.ToLower();
							switch (columnName)
							{
								case "ismember":
									// ismember must be an int column; only the value 1 counts as
									// membership, so 0 or 2 both give false.
									group.UserIsMember = (int) row[column] == 1;
									break;
								case "name":
									group.Name = row[column].ToString();
									break;
								case "description":
									group.Description = row[column].ToString();
									break;
								case "owner":
									group.Owner = long.Parse(row[column].ToString());
									break;
								case "gid":
									group.GID = long.Parse(row[column].ToString());
									break;
								case "adminid":
									group.AdminID = row[column].ToString();
									break;
							}
						}
					}
					groups[count++] = group;
				}
			}
			return groups;
		}

		/// <summary>
		/// tablename fills Name and webservicesid fills OwnerWSID; every other column name matches
		/// its field.
		/// </summary>
		public static Table[] dataSet2Table(DataSet dataSet)
		{
			// Sized from every table, as in dataSet2Filter.
			Table[] tables = new Table[rowCount(dataSet)];
			int count = 0;
			foreach(DataTable table in dataSet.Tables)
			{
				foreach(DataRow row in table.Rows)
				{
					Table tab = new Table();
					foreach(DataColumn column in table.Columns)
					{
						if(row[column] != null && row[column].ToString().Length > 0)
						{
							string columnName = column.ColumnName.ToLower();
							switch (columnName)
							{
								case "tablename":
									tab.Name = row[column].ToString();
									break;
								case "mydbname":
									tab.MyDBName = row[column].ToString();
									break;
								case "userid":
									tab.UserID = row[column].ToString();
									break;
								case "webservicesid":
									tab.OwnerWSID = long.Parse(row[column].ToString());
									break;
								case "groupname":
									tab.GroupName = row[column].ToString();
									break;
							}
						}
					}
					tables[count++] = tab;
				}
			}
			return tables;
		}

        public static CJType[] dataTable2CJType(DataTable table)
        {
            CJType[] types = new CJType[table.Rows.Count];
            int count = 0;
            foreach (DataRow row in table.Rows)
            {
                CJType type = new CJType();
                foreach (DataColumn column in table.Columns)
                {
                    if (row[column] != null && row[column].ToString().Length > 0)
                    {
                        string columnName = column.ColumnName.ToLower();
                        switch (columnName)
                        {
                            case "description":
                                // as string leaves Description or Type null when the column holds
                                // something other than text, rather than throwing.
                                type.Description = row[column] as string;
                                break;
                            case "type":
                                type.Type = row[column] as string;
                                break;
                        }
                    }
                }
                types[count++] = type;
            }
            return types;
        }
	}
}
