using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using NUnit.Framework;

namespace edu.zennelor.Zaldetor.CJSetup
{
    /// <summary>
    /// Runs CJSetup.exe as a user would, against the SQL Server stand-in, with its settings pointing
    /// at a catalog of its own holding servers, users and mydbhosts rows for two hosts (the two
    /// names under which the stand-in is reached).
    /// </summary>
    [TestFixture]
    public class CJSetupRunTests
    {
        string host1, host2, dir;

        [TestFixtureSetUp]
        public void MakeCatalog()
        {
            var ba = new SqlConnectionStringBuilder(ConfigurationManager.AppSettings["BatchAdminCSTRING"]);
            host1 = ba.DataSource;
            host2 = "localhost" + host1.Substring(host1.IndexOf(','));
            string stamp = DateTime.Now.Ticks.ToString();
            ba.InitialCatalog = "CJSetupTest_" + stamp;
            using (var c = new SqlConnection(ba.ConnectionString))
            {
                c.Open();
                new SqlCommand(@"
create table servers (name varchar(50), target varchar(50), host varchar(100), cat varchar(100), usr varchar(50), [password] varchar(50))
create table mydbhosts (mydbhost varchar(50), server varchar(100), usr varchar(50), pass varchar(50))
create table users (webservicesid bigint, mydbhost varchar(50), mydbname varchar(100))", c).ExecuteNonQuery();
                var ins = new SqlCommand(@"
insert into servers values ('q1', 'SKY', @h1, @cat1, 'sa', 'sa')
insert into servers values ('q2', 'SKY', @h2, @cat1, 'reader', 'pw')
insert into mydbhosts values ('mh', @h2, 'sa', 'sa')
insert into users values (1, 'mh', @cat2)", c);
                ins.Parameters.AddWithValue("@h1", host1);
                ins.Parameters.AddWithValue("@h2", host2);
                ins.Parameters.AddWithValue("@cat1", "CJSetupSky_" + stamp);
                ins.Parameters.AddWithValue("@cat2", "CJSetupMyDB_" + stamp);
                ins.ExecuteNonQuery();
            }
            // The program reads its settings from CJSetup.exe.config beside it: a copy of the exe
            // gets one naming the new catalog.
            dir = Path.Combine(Path.GetTempPath(), "cjsetup_" + stamp);
            Directory.CreateDirectory(dir);
            string exe = new Uri(typeof(CJSetup).Assembly.CodeBase).LocalPath;
            File.Copy(exe, Path.Combine(dir, "CJSetup.exe"));
            File.WriteAllText(Path.Combine(dir, "CJSetup.exe.config"),
                "<configuration><appSettings><add key=\"BatchAdminCSTRING\" value=\"" + ba.ConnectionString + "\"/>"
                + "<add key=\"adminLogin\" value=\"" + ConfigurationManager.AppSettings["adminLogin"] + "\"/></appSettings></configuration>");
        }

        [TestFixtureTearDown]
        public void RemoveCopy()
        {
            if (dir != null) Directory.Delete(dir, true);
        }

        string Run()
        {
            var p = Process.Start(new ProcessStartInfo("mono", "CJSetup.exe")
                { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
            Assert.IsTrue(p.WaitForExit(60000), "CJSetup did not finish");
            return output;
        }

        static int Count(string text, string part)
        {
            int n = 0;
            for (int i = text.IndexOf(part); i >= 0; i = text.IndexOf(part, i + part.Length)) n++;
            return n;
        }

        [Test]
        public void LinksEveryHostPairAndMapsEveryLoginTwice()
        {
            string first = Run();
            StringAssert.Contains("Checking links -", first);
            StringAssert.Contains("Checking users -", first);
            // Two hosts give 2 x 2 link lines.
            foreach (string src in new[] { host1, host2 })
                foreach (string dst in new[] { host1, host2 })
                    Assert.AreEqual(1, Count(first, ("[" + src + "]").PadRight(50) + " -> " + ("[" + dst + "]").PadLeft(25)), src + " -> " + dst);
            // Three catalog rows (two on the SKY servers, one MyDB), each mapped in every catalog.
            Assert.AreEqual(9, Count(first, "Creating ["), first);
            StringAssert.Contains((host2 + ".reader").PadLeft(25), first);
            // Nothing else: no error line and no login failure message (printed without prefix).
            Assert.AreEqual(2 + 4 + 9, Lines(first), first);

            // A second run finds every link there ("already exists") and says nothing about it.
            string second = Run();
            Assert.AreEqual(0, Count(second, "ERROR"), second);
            Assert.AreEqual(2 + 4 + 9, Lines(second), second);
        }

        static int Lines(string text)
        {
            return text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Length;
        }
    }
}
