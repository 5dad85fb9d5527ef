using System;
using System.IO;
using System.Collections.Generic;
using System.Data;

namespace net.taltaza.data
{
    /// <summary>
    /// A data reader for CSV text
    /// </summary>
    public class CSVDataReader : IDataReader
    {
        private TextReader origReader;  // this is the text stream being read by this DataReader
        private StreamReader tmpFileReader;  // this is the file we copy original location to
        public int rowsParsed = 0;
        private CSVStreamInfo csi;
        private string tmpFileName; // we need to copy the original to disk to read column typing info.
        private Dictionary<string, int> col2Ordinal = new Dictionary<string, int>();

        public CSVDataReader(TextReader s) { this.origReader = s; }

        /// <summary>
        /// Upload to sql server database
        /// </summary>
        /// <param name="cstring">MSSqlServer</param>
        /// <param name="tableName">Name of table where csv will be uploaded</param>
        /// <param name="tabExists">if true append to the table.  If false create a new table.</param>
        public void UploadTo(string cstring, string tableName, bool tabExists)
        {
            // Init must run before the connection opens, because it copies the text to the temp
            // file and fills csi, which the create statement and the bulk copy both read.
            Init(cstring, tableName, tabExists);

            using (System.Data.SqlClient.SqlConnection conn
                = new System.Data.SqlClient.SqlConnection(cstring))
            {
                conn.Open();

                // When appending, the table must already have columns that take the header names;
                // no create statement is sent.
                if (!tabExists)
                {
                    using (System.Data.SqlClient.SqlCommand c = conn.CreateCommand())
                    {
                        c.CommandText = GetCreateTableQry(tableName);
                        c.ExecuteNonQuery();
                    }
                }

                using (System.Data.SqlClient.SqlBulkCopy bcp
                    = new System.Data.SqlClient.SqlBulkCopy(conn))
                {
                    // If the table did not exist before hand, we just created it, fill it up!
                    bcp.DestinationTableName = tableName;
                    // The timeout is in seconds, so 28800 allows eight hours for one load; a value
                    // of 0 would mean no limit.
                    bcp.BulkCopyTimeout = 28800;  // 8 hrs

                    // The bulk copy pulls rows through Read and the indexers below, so this reader
                    // must already sit past the header line.
                    bcp.WriteToServer(this);
                }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Closes the reader over the temp file before deleting it, since the delete can fail while
        /// the file is still open. Both fields stay null if Init never ran.
        /// </summary>
        public void Dispose()
        {
            if (tmpFileReader != null)
                tmpFileReader.Close();
            if (tmpFileName != null)
                System.IO.File.Delete(tmpFileName);
        }

        #endregion

        #region IDataRecord Members

        /// <summary>
        /// Valid only after Init has set csi; reading it earlier throws a NullReferenceException.
        /// </summary>
        public int FieldCount
        {
            get { return csi.ColumnNames.Length; }
        }

        public object this[string colName]
        {
            get { return this[GetOrdinal(colName)]; }
        }

        /// <summary>
        /// Returns the value that csi parsed for the current row; the getters below cast it
        /// directly, so a getter that does not match the learned type throws InvalidCastException.
        /// </summary>
        public object this[int colIndex]
        {
            get { return this.csi.CurrentRow[colIndex]; }
        }

        public bool GetBoolean(int i)
        {
            return (bool)this[i];
        }

        public byte GetByte(int i)
        {
            return (byte)this[i];
        }

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferOffset, int length)
        {
            throw new NotImplementedException();
        }

        public char GetChar(int i)
        {
            return (char)this[i];
        }

        public long GetChars(int i, long fieldOffset, char[] buffer, int bufferOffset, int length)
        {
            throw new NotImplementedException();
        }

        public IDataReader GetData(int i)
        {
            throw new NotImplementedException();
        }

        public string GetDataTypeName(int i)
        {
            return GetFieldType(i).Name;
        }

        public DateTime GetDateTime(int i)
        {
            return (DateTime)this[i];
        }

        public decimal GetDecimal(int i)
        {
            return (decimal)this[i];
        }

        public double GetDouble(int i)
        {
            return (double)this[i];
        }

        public Type GetFieldType(int i)
        {
            throw new NotImplementedException("GetFieldType");
        }

        public float GetFloat(int i)
        {
            return (float)this[i];
        }

        public Guid GetGuid(int i)
        {
            return (Guid)this[i];
        }

        public short GetInt16(int i)
        {
            return (short)this[i];
        }

        public int GetInt32(int i)
        {
            return (int)this[i];
        }

        public long GetInt64(int i)
        {
            return (long)this[i];
        }

        public string GetName(int i)
        {
            return csi.ColumnNames[i];
        }

        public int GetOrdinal(string colName)
        {
            return col2Ordinal[colName];
        }

        public string GetString(int i)
        {
            return this[i].ToString();
        }

        public object GetValue(int i)
        {
            return this[i];
        }

        public int GetValues(object[] values)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// No value is ever reported as null, so a consumer takes every field as it was parsed.
        /// </summary>
        public bool IsDBNull(int i)
        {
            return false;
        }

        #endregion

        #region IDataReader Members

        public int Depth
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsClosed
        {
            get { return false; }
        }

        public int RecordsAffected
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Does nothing; the temp file is released only by Dispose.
        /// </summary>
        public void Close()
        { }

        public DataTable GetSchemaTable()
        {
            throw new NotImplementedException();
        }

        public bool NextResult()
        {
            throw new NotImplementedException("next result");
        }

        /// <summary>
        /// Reads one line from the temp file and returns false at its end. Each line is one row, so
        /// a quoted field that spans lines is not kept together.
        /// </summary>
        public bool Read()
        {
            string s = tmpFileReader.ReadLine();
            if (s == null)
                return false;

            csi.ParseRow(s);

            return true;
        }

        #endregion


        /// <summary>
        /// Returns the text for createing a table in sql server.
        /// </summary>
        /// <param name="tableName">Name for the table</param>
        /// <returns>A query which will create the named table in ms sql</returns>
        public string GetCreateTableQry(string tableName)
        {
            // Construct SQL statement to create a new table based on the learned column types
            string sqlCreate = "create table [" + EscapeName(tableName) + "] (\n";

            // Each column gets its learned SQL type and a trailing comma. The last comma is
            // removed after the loop. For example, columns a and b give "[a] Int,\n[b]
            // VarChar(MAX)".
            for (int index = 0; index < csi.ColumnNames.Length; index++)
            {
                sqlCreate += "\n[" + EscapeName(csi.ColumnNames[index]) + "]";
                sqlCreate += " " + csi.GetSqlType(index);

                // VarChar columns get (MAX), so no learned text value is cut short however long it
                // is.
                if (csi.GetSqlType(index) == System.Data.SqlDbType.VarChar)
                { sqlCreate += "(MAX)"; }
                
                sqlCreate += ",";  // Because we are about to add another type to this table
            }

            // Trim removes only commas at the ends, so it drops the trailing comma but leaves the
            // ones between columns.
            sqlCreate = sqlCreate.Trim(',');
            sqlCreate += ")";

            return sqlCreate;
        }

        internal static string EscapeName(string name)
        {
            // Doubling "]" keeps a name inside its [ ] delimiters. For example, a]b becomes
            // [a]]b].
            return name == null ? null : name.Replace("]", "]]");
        }

        private void Init(string cstring, string tableName, bool tabExists)
        {
            // set up temp file
            this.tmpFileName = System.IO.Path.GetTempFileName();

            // copy to temp file
            using (StreamWriter write = new StreamWriter(System.IO.File.OpenWrite(tmpFileName)))
            {
                // The source reader can be read only once, so it is copied line by line: one pass
                // learns the types and a second pass serves the rows.
                string s = origReader.ReadLine();
                while (s != null)
                {
                    write.WriteLine(s);
                    s = origReader.ReadLine();
                }
                write.Flush();
            }

            using (StreamReader read = new StreamReader(System.IO.File.OpenRead(tmpFileName)))
            {
                string hdr = read.ReadLine();
                // Trim removes every '#' at either end, so "#a,b#" becomes "a,b". A '#' in the
                // middle stays. An empty source makes hdr null, and this line then throws.
                hdr = hdr.Trim(new char[] { '#' }); // strip leading and trailing # from the header line

                if (tabExists)
                {
                    // We already know the columns we are inserting into, just make sure they match the hdr row
                    this.csi = new CSVStreamInfo(hdr, cstring, tableName);
                }
                else
                {
                    // Since we are creating this column, learn them by reading the file 
                    this.csi = new CSVStreamInfo(hdr);

                    // Read the rest of the file to adapt the data types to the incoming data
                    hdr = read.ReadLine();
                    // Every data line is read once before any row is served, so each column's type
                    // fits all values in the file.
                    while (hdr != null)
                    {
                        this.csi.LearnColTypes(hdr);
                        hdr = read.ReadLine();
                    }
                }
            }
            // reopen the tmp file to read the rows from the beginning
            tmpFileReader = new StreamReader(System.IO.File.OpenRead(tmpFileName));
            // A header with the same column name twice makes Add throw ArgumentException.
            for (int i = 0; i < csi.ColumnNames.Length; i++)
                col2Ordinal.Add(csi.ColumnNames[i], i);

            // skip first line is the column name line from the file
            tmpFileReader.ReadLine(); 
        }
    }
}
