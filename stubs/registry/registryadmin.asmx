<%@ WebService Language="C#" Class="RegistryStandIn.RegistryAdmin" %>
// Stand-in for the remote registry web service (registryadmin.asmx) that net.taltaza.RegistryTools
// calls through its SOAP proxy (net.taltaza/src/Registry/Reference.cs). It answers the two calls
// RegistryTools makes, QueryRegistry and DSQueryRegistry, by filtering the resource table in
// resources.txt (tab-separated, header line = column names) with the caller's predicate, read as a
// DataTable filter expression with an optional trailing "order by ..." clause.
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Services;
using System.Xml.Serialization;

namespace RegistryStandIn {
    // Same wire shape as the client's net.taltaza.Registry.SimpleResource.
    [XmlType(Namespace="http://www.us-vo.org")]
    public class SimpleResource {
        public string Title;
        public string ShortName;
        public string Publisher;
        public string Creator;
        public string Subject;
        public string Description;
        public string Identifier;
        public string ReferenceURL;
        public string ServiceURL;
        public string ContactName;
        public string ContactEmail;
        public string Type;
        public string ContentLevel;
        public string ResourceType;
        public string Compliance;
        public double Longitude;
        public double Latitude;
        public int MaxRecords;
        public string PrimaryTable;
        public string PrimaryKey;
    }

    [WebService(Namespace="http://www.us-vo.org")]
    public class RegistryAdmin : WebService {
        [WebMethod]
        public SimpleResource[] QueryRegistry(string predicate) {
            DataRow[] rows = Filter(predicate);
            SimpleResource[] res = new SimpleResource[rows.Length];
            for (int i = 0; i < rows.Length; i++) {
                res[i] = new SimpleResource();
                foreach (FieldInfo f in typeof(SimpleResource).GetFields())
                    if (rows[i][f.Name] != DBNull.Value) f.SetValue(res[i], rows[i][f.Name]);
            }
            return res;
        }

        [WebMethod]
        public DataSet DSQueryRegistry(string predicate) {
            DataRow[] rows = Filter(predicate);
            DataSet ds = new DataSet("Registry");
            DataTable t = rows.Length > 0 ? rows[0].Table.Clone() : Load().Clone();
            foreach (DataRow r in rows) t.ImportRow(r);
            ds.Tables.Add(t);
            return ds;
        }

        private static DataRow[] Filter(string predicate) {
            Match m = Regex.Match(predicate, @"^(.*?)\s*\border\s+by\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            string filter = m.Success ? m.Groups[1].Value : predicate;
            return Load().Select(filter, m.Success ? m.Groups[2].Value : "");
        }

        // The table's columns are SimpleResource's fields, typed alike; string matching ignores case.
        private static DataTable Load() {
            DataTable t = new DataTable("Resource");
            foreach (FieldInfo f in typeof(SimpleResource).GetFields())
                t.Columns.Add(f.Name, f.FieldType);
            string[] lines = File.ReadAllLines(HttpContext.Current.Server.MapPath("~/resources.txt"));
            string[] head = lines[0].Split('\t');
            for (int i = 1; i < lines.Length; i++) {
                if (lines[i].Trim().Length == 0) continue;
                string[] vals = lines[i].Split('\t');
                DataRow r = t.NewRow();
                for (int c = 0; c < head.Length && c < vals.Length; c++)
                    if (vals[c].Length > 0)
                        r[head[c]] = Convert.ChangeType(vals[c], t.Columns[head[c]].DataType, CultureInfo.InvariantCulture);
                t.Rows.Add(r);
            }
            return t;
        }
    }
}
