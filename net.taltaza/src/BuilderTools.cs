/*
 * Grows an ADQL document in place on top of ADQLTools: new FROM tables and select columns are
 * parsed from generated SQL, taken from a scratch document, imported and appended. AddArchiveTable
 * returns the alias it chose, the one to pass to AddSelectCol for that table. AddStringCondition
 * works on plain SQL text instead.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

using net.taltaza;
using net.taltaza.adql;

namespace net.taltaza {
    public class BuilderTools : ADQLTools {
        /// <summary>
        /// The alias comes from GetNewAlias, so it differs from existing archive aliases; n and
        /// table are joined as n:table. The document must already have Select/From.
        /// </summary>
        public static string AddArchiveTable(XmlDocument doc, string n, string table) {
            string alias = GetNewAlias(doc);
            string sql = "select " + alias + ".* from " + n + ":" + table + " " + alias;
            selectType adql = Sql2ADQL(sql);
            XmlDocument tempDoc = LoadXmlDoc(adql);

            //place from clause in the existing doc
            XmlNode archTab = tempDoc.SelectSingleNode("Select/From/Table");
            archTab = doc.ImportNode(archTab, true);
            XmlNode from = doc.SelectSingleNode("Select/From");

            from.AppendChild(archTab);
            return alias;
        }

        /// <summary>
        /// Skips the append when a direct column reference with the same alias and column, ignoring
        /// case, is already selected; aliased items are not checked.
        /// </summary>
        public static void AddSelectCol(XmlDocument doc, string al, string col) {
            //place select column in the doc
            XmlNode n = GetSelectColumnNode(al, col);
            n = doc.ImportNode(n, true);
            XmlNodeList cols = GetSelectColumnNodes(doc);
            bool alreadyThere = false;
            string qal;
            string qcol;

            string ual = al.ToUpper();
            string ucol = col.ToUpper();
            foreach (XmlNode node in cols) {
                qal = GetAlias(node).ToUpper();
                qcol = GetColumn(node).ToUpper();
                if (qal.CompareTo(ual) == 0
                    && qcol.CompareTo(ucol) == 0) {
                    alreadyThere = true;
                    break;
                }
            }
            if (!alreadyThere)
                GetSelectionList(doc).AppendChild(n);
        }

        /// <summary>
        /// Example: "select * from t" with "x&gt;1" gives "select * from t WHERE x&gt;1"; adding
        /// "y&lt;2" then gives "... WHERE x&gt;1 AND y&lt;2".
        /// </summary>
        public static string AddStringCondition(string qry, string condition) {
            // Any "where", in any case, counts, even inside a literal or subquery.
            return qry + (qry.ToUpper().IndexOf("WHERE") > -1 ? " AND " + condition : " WHERE " + condition);
        }
    }
}
