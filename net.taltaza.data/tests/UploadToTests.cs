/*
 * Uploads CSV text with CSVDataReader.UploadTo into a local SQL Server database and reads the
 * table back through a DataSet. A new table takes the column names and types learned from the
 * data; an append takes the types from the existing table and must match its header. Table names
 * carry the tick count so that every run creates its own table.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using NUnit.Framework;

namespace net.taltaza.data
{
    /// <summary>
    /// CSVDataReader.UploadTo against the SQL Server stand-in on 127.0.0.1,1433: a new table with
    /// the learned types, then an append to it.
    /// </summary>
    [TestFixture]
    public class UploadToTests
    {
        /// <summary>
        /// Both Upload and Read open connections to the UploadToTests database with this string.
        /// </summary>
        const string CSTRING = "Data Source=127.0.0.1,1433;Initial Catalog=UploadToTests;User ID=sa;Password=sa";

        static DataTable Read(string sql)
        {
            using (var c = new SqlConnection(CSTRING))
            {
                var ds = new DataSet();
                // Fill opens and closes the connection itself, and the using block disposes it.
                new SqlDataAdapter(sql, c).Fill(ds);
                return ds.Tables[0];
            }
        }

        static void Upload(string csv, string table, bool tabExists)
        {
            CSVDataReader r = new CSVDataReader(new StringReader(csv));
            // Dispose sits in finally so the reader is released even when UploadTo throws, as in
            // the mismatch test.
            try { r.UploadTo(CSTRING, table, tabExists); }
            finally { r.Dispose(); }
        }

        [Test]
        public void NewTableTakesLearnedTypesThenAppends()
        {
            string table = "csv_" + DateTime.Now.Ticks;
            // The # marks around the header are stripped from the names; the empty note in the
            // first row comes back as an empty string, not null.
            Upload("#id,ratio,name,note#\n1,1.5,alpha,\n2,-2.25,beta,b\n3,4,\"gamma, delta\",c\n", table, false);

            DataTable t = Read("select * from [" + table + "] order by id");
            Assert.AreEqual(new[] { typeof(int), typeof(double), typeof(string), typeof(string) },
                new[] { t.Columns[0].DataType, t.Columns[1].DataType, t.Columns[2].DataType, t.Columns[3].DataType });
            Assert.AreEqual(new[] { "id", "ratio", "name", "note" },
                new[] { t.Columns[0].ColumnName, t.Columns[1].ColumnName, t.Columns[2].ColumnName, t.Columns[3].ColumnName });
            Assert.AreEqual(3, t.Rows.Count);
            Assert.AreEqual(new object[] { 1, 1.5, "alpha", "" }, t.Rows[0].ItemArray);
            // 4 reads back as 4.0 because ratio was learned as float from 1.5 and -2.25.
            Assert.AreEqual(new object[] { 3, 4.0, "gamma, delta", "c" }, t.Rows[2].ItemArray);

            // Appending reads the types from the table, so 7.0 is a float and "5" stays text.
            Upload("id,ratio,name,note\n4,7.0,epsilon,5\n", table, true);
            t = Read("select * from [" + table + "] order by id");
            Assert.AreEqual(4, t.Rows.Count);
            Assert.AreEqual(new object[] { 4, 7.0, "epsilon", "5" }, t.Rows[3].ItemArray);
        }

        [Test]
        public void AppendWithOtherHeaderFailsBeforeLoading()
        {
            string table = "csv_" + DateTime.Now.Ticks;
            Upload("a,b\n1,x\n", table, false);
            // A renamed second column throws ColMismatchException before any row is inserted, so
            // the count stays at one.
            Assert.Throws<ColMismatchException>(delegate { Upload("a,c\n2,y\n", table, true); });
            Assert.AreEqual(1, Read("select count(*) from [" + table + "]").Rows[0][0]);
        }
    }
}
