/*
 * Covers the data side of the portal. It uploads a DataSet into a new table of the portal
 * database, adds unit-vector columns, converts sexagesimal RA/Dec columns to degrees, and checks
 * CSV and HTML text output and the RunID log file. Table builds a one-table DataSetWrapper whose
 * columns share a single type, and Col finds a column index by exact name, giving -1 when the
 * column is absent. The upload and log tests need the portal database and the log folder to be
 * reachable.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using NUnit.Framework;

using net.taltaza.data;

namespace net.taltaza {
    [TestFixture]
    public class PortalDataTests {
        static DataSetWrapper Table(string[] cols, Type type, params object[][] rows) {
            DataTable t = new DataTable();
            foreach (string c in cols) t.Columns.Add(c, type);
            foreach (object[] r in rows) t.Rows.Add(r);
            DataSet ds = new DataSet();
            ds.Tables.Add(t);
            return new DataSetWrapper(ds);
        }

        static int Col(DataWrapper dw, string name) {
            for (int i = 0; i < dw.ColCount; i++)
                if (dw.ColName(i) == name) return i;
            return -1;
        }

        [Test]
        public void UploadVODataLoadsANewPortalTable() {
            DataTable t = new DataTable();
            t.Columns.Add("id", typeof(int));
            t.Columns.Add("name", typeof(string));
            t.Columns.Add("ra", typeof(double));
            t.Rows.Add(new object[] { 1, "first", 10.5 });
            t.Rows.Add(new object[] { 2, null, 200.25 });
            DataSetData data = new DataSetData();
            data.DataSet = new DataSet();
            data.DataSet.Tables.Add(t);

            // A random table name keeps runs from colliding with tables left behind by earlier
            // runs.
            string table = "up_" + Guid.NewGuid().ToString("N");
            using (SqlConnection con = new SqlConnection(DBUtil.pDB)) {
                con.Open();
                ADQLTools.UploadVOData(data, table, con.CreateCommand());
            }
            DataTable back = DBUtil.PDBSelect("select id, name, ra from " + table + " order by id").Tables[0];
            Assert.AreEqual(2, back.Rows.Count);
            Assert.AreEqual(1, back.Rows[0]["id"]);
            Assert.AreEqual("first", back.Rows[0]["name"]);
            // A null cell must arrive as a database NULL, not as an empty string.
            Assert.AreEqual(DBNull.Value, back.Rows[1]["name"]);
            Assert.AreEqual(200.25, back.Rows[1]["ra"]);
            // An empty table name with no command must fail with exactly Exception, since
            // Assert.Throws does not accept subclasses.
            Assert.Throws<Exception>(delegate { ADQLTools.UploadVOData(data, "", null); });
        }

        [Test]
        public void MakeXYZAddsUnitVector() {
            // RA 90, Dec 0 points along y, and RA 0, Dec 90 points at the pole. So the first row
            // must get cx 0 and cy 1, and the second row cz 1. The three new columns raise the
            // count from 2 to 5.
            DataSetWrapper dw = Table(new string[] { "RA", "Dec" }, typeof(double), new object[] { 90.0, 0.0 }, new object[] { 0.0, 90.0 });
            DBUtil.MakeXYZ(dw);
            Assert.AreEqual(5, dw.ColCount);
            Assert.AreEqual(1.0, (double)dw[0, Col(dw, "cy")], 1e-12);
            Assert.AreEqual(0.0, (double)dw[0, Col(dw, "cx")], 1e-12);
            Assert.AreEqual(1.0, (double)dw[1, Col(dw, "cz")], 1e-12);

            // Lower-case ra/dec names are found too. A row with a missing RA gets cz exactly 0
            // instead of sin(10°) and does not stop the next row from being computed.
            DataSetWrapper gap = Table(new string[] { "ra", "dec" }, typeof(double), new object[] { null, 10.0 }, new object[] { 90.0, 0.0 });
            DBUtil.MakeXYZ(gap);
            Assert.AreEqual(0.0, (double)gap[0, Col(gap, "cz")]);
            Assert.AreEqual(1.0, (double)gap[1, Col(gap, "cy")], 1e-12);
        }

        [Test]
        public void HmsDmsColumnsBecomeDegrees() {
            DataSetWrapper multi = Table(new string[] { "ra_h", "ra_m", "ra_s", "dec_d", "dec_m", "dec_s" }, typeof(string),
                new object[] { "12", "30", "36", "-45", "30", "36" });
            DataUtils.hmsMulti2Degrees(multi);
            // 12h30m36s is 12.51 hours, and 12.51 × 15 = 187.65 degrees. -45°30'36" is -(45 +
            // 0.51) = -45.51, so the sign applies to the whole value.
            Assert.AreEqual(187.65, (double)multi[0, Col(multi, "ra")], 1e-9);
            Assert.AreEqual(-45.51, (double)multi[0, Col(multi, "dec")], 1e-9);

            DataSetWrapper single = Table(new string[] { "ra", "h:m:s", "d:m:s" }, typeof(string),
                new object[] { "x", "12:30:36", "+45:30:36" });
            DataUtils.hmsSingle2Degrees(single);
            // The existing ra column is renamed to _ra so that the computed column can take the
            // name ra.
            Assert.AreEqual("_ra", single.ColName(0));
            Assert.AreEqual(187.65, (double)single[0, Col(single, "ra")], 1e-9);
            Assert.AreEqual(45.51, (double)single[0, Col(single, "dec")], 1e-9);

            // spelled-out unit names, seconds on one row only, degrees of "-00"
            DataSetWrapper rows = Table(new string[] { "ra hours", "ra minutes", "ra seconds", "dec_d", "dec_m", "dec_s" }, typeof(string),
                new object[] { "12", "30", "36", "10", "0", "36" }, new object[] { "12", "30", "", "-00", "30", "" });
            DataUtils.hmsMulti2Degrees(rows);
            // Empty seconds count as zero, so 12h30m gives 12.5 × 15 = 187.5. Degrees of -00 with
            // 30 minutes give -0.5, which shows the sign is read from the text, not from the zero
            // value.
            Assert.AreEqual(187.5, (double)rows[1, Col(rows, "ra")], 1e-9);
            Assert.AreEqual(-0.5, (double)rows[1, Col(rows, "dec")], 1e-9);
            DataSetWrapper south = Table(new string[] { "h:m:s", "d:m:s" }, typeof(string), new object[] { "12:30:36", "-00:30:36" });
            DataUtils.hmsSingle2Degrees(south);
            // The single-column form follows the same sign rule: -00:30:36 gives -0.51.
            Assert.AreEqual(-0.51, (double)south[0, Col(south, "dec")], 1e-9);

            DataSetWrapper none = Table(new string[] { "x", "y" }, typeof(string), new object[] { "1", "2" });
            // With neither layout present, each converter fails with its own message prefix.
            StringAssert.StartsWith("Format not accepted", Assert.Throws<Exception>(delegate { DataUtils.hmsMulti2Degrees(none); }).Message);
            StringAssert.StartsWith("Could not find dec column", Assert.Throws<Exception>(delegate { DataUtils.hmsSingle2Degrees(none); }).Message);
        }

        [Test]
        public void TextOutputsKeepEveryCell() {
            DataSet ds = new DataSet();
            ds.Tables.Add().Columns.Add("name");
            ds.Tables[0].Columns.Add("note");
            ds.Tables[0].Rows.Add(new object[] { "a,b", "say \"hi\"\nbye" });
            // Cells holding commas, quotes or line breaks are quoted, inner quotes are doubled and
            // the embedded newline is kept. The whole output ends with two newlines.
            Assert.AreEqual("name,note\n\"a,b\",\"say \"\"hi\"\"\nbye\"\n\n", DataUtils.dataSet2CSVString(ds).Replace("\r", ""));
            // The expected text has a leading space and keeps the < character unchanged.
            Assert.AreEqual(" 1 <", WebUtils.text2html("1 <"));
        }

        [Test]
        public void RunIDWritesItsLogLines() {
            string id = Guid.NewGuid().ToString();
            // RunID is built with a null first argument and a fresh id, so the lines it writes can
            // be found by that id.
            RunID run = new RunID(null, id);
            run.BeginLog();
            run.WriteQuery("select 1");
            run.WriteError("no such table");
            run.EndLog();
            string[] lines = File.ReadAllLines(run.log_loc + run.GetLogFileName());
            // The last $QUERY line is searched for because the log file may hold lines from
            // earlier runs. The error line follows it directly, and the next line carries the run
            // identifier and the test's method name.
            int i = Array.FindLastIndex(lines, delegate(string l) { return l == "$QUERY: select 1"; });
            Assert.IsTrue(i >= 0);
            Assert.AreEqual("$ERROR: no such table", lines[i + 1]);
            StringAssert.Contains(",ivo://taltaza.net/portal?" + id + ",RunIDWritesItsLogLines,", lines[i + 2]);
            StringAssert.StartsWith("ivo___taltaza.net_portal_", run.GetLogFileName());
        }
    }
}
