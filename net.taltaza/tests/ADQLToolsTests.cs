/*
 * Exercises the ADQL helpers end to end. One query is parsed by Sql2ADQL into a selectType, then
 * serialized into an XmlDocument by LoadXmlDoc. The document is probed with the Get* readers,
 * edited, and turned back into text through Xml2ADQL and ToString. Each reader assertion therefore
 * pins both the shape the parser produces and the query the reader uses. Further tests check the
 * detached node templates, BuilderTools edits on a loaded document, the text layout of
 * DumpExecPlan and the token named in parser error messages.
 */
using System;
using System.IO;
using System.Xml;
using NUnit.Framework;

using net.taltaza.adql;

namespace net.taltaza {
    [TestFixture]
    public class ADQLToolsTests {
        /// <summary>
        /// Query and Sql are the same statement, and Sql is the exact text ToString must give back
        /// for Query: keywords are upper-cased and everything else is unchanged. Sql also serves as
        /// the fixed point when the printed text is parsed again.
        /// </summary>
        const string Query = "select a.type, count(*) as n from OPTSKY:PhotoObj a, IRSKY:psc b " +
            "where a.objid = b.objid and (a.r < 18 or b.j < 16) and region('CIRCLE J2000 180 0 10') " +
            "group by a.type order by a.type desc";
        const string Sql = "SELECT a.type, count(*) AS n FROM OPTSKY:PhotoObj a, IRSKY:psc b " +
            "WHERE a.objid = b.objid AND (a.r < 18 OR b.j < 16) AND REGION('CIRCLE J2000 180 0 10') " +
            "GROUP BY a.type ORDER BY a.type DESC";

        [Test]
        public void Sql2ADQLGivesTheDocumentTheXPathReadsAndSqlBack() {
            selectType adql = ADQLTools.Sql2ADQL(Query);
            XmlDocument doc = ADQLTools.LoadXmlDoc(adql);

            // One node is returned per FROM entry, in source order. Node and table are split from
            // the NODE:Table form, and the alias is read from the same node.
            XmlNodeList from = ADQLTools.GetFromTables(doc);
            Assert.AreEqual(2, from.Count);
            Assert.AreEqual("OPTSKY", ADQLTools.GetNode(from[0]));
            Assert.AreEqual("PhotoObj", ADQLTools.GetTable(from[0]));
            Assert.AreEqual("b", ADQLTools.GetAlias(from[1]));
            // Only plain column references count here. count(*) AS n is an aliased expression and
            // is reached through GetAliasedSelectRefs instead, which is why the column count stays
            // at one.
            XmlNodeList cols = ADQLTools.GetSelectColumnNodes(doc);
            Assert.AreEqual(1, cols.Count);
            Assert.AreEqual("a", ADQLTools.GetAlias(cols[0]));
            Assert.AreEqual("type", ADQLTools.GetColumn(cols[0]));
            Assert.AreEqual("n", ADQLTools.GetAlias(ADQLTools.GetAliasedSelectRefs(doc)[0]));
            // a.objid = b.objid, the bracket, the OR, its two comparisons and the region
            Assert.AreEqual(6, ADQLTools.GetWhereConditions(doc).Count);
            Assert.AreEqual("CIRCLE J2000 180 0 10", ADQLTools.GetRegionClause(doc).InnerText);
            // GROUP BY and ORDER BY give one clause each, so two are expected. by[1] is the second
            // in document order, and its first child is the column reference a.type.
            XmlNodeList by = ADQLTools.GetByClauses(doc);
            Assert.AreEqual(2, by.Count);
            Assert.AreEqual("type", ADQLTools.GetColumn(by[1].FirstChild));

            // Printing must reproduce Sql exactly, and parsing that printed text must print the
            // same again, so the round trip is stable after one pass.
            Assert.AreEqual(Sql, adql.ToString());
            Assert.AreEqual(Sql, ADQLTools.Sql2ADQL(adql.ToString()).ToString());
        }

        [Test]
        public void Xml2ADQLRoundTripsAndRegionRemovalLeavesIdentity() {
            selectType adql = ADQLTools.Sql2ADQL(Query);
            XmlDocument doc = ADQLTools.LoadXmlDoc(adql);
            selectType back = (selectType)ADQLTools.Xml2ADQL(doc);
            // Comparing the serialized XML of both objects checks that nothing is lost between
            // object and document in either direction.
            Assert.AreEqual(ADQLTools.Object2XmlString(adql), ADQLTools.Object2XmlString(back));

            // Removing every element carrying the REGION attribute must drop the region predicate.
            // The expected text shows the printer rendering the gap as 1 = 1, so the AND chain
            // stays valid.
            ADQLTools.RemoveAllElementsWithAttribute(doc, ADQL.REGION);
            Assert.IsNull(ADQLTools.GetRegionClause(doc));
            Assert.AreEqual(Sql.Replace("REGION('CIRCLE J2000 180 0 10')", "1 = 1"), ADQLTools.Xml2ADQL(doc).ToString());
        }

        [Test]
        public void NodeTemplates() {
            // Each template is a detached node checked only through its attributes and children,
            // so these asserts fix the shape other code inserts into query documents.
            XmlNode count = ADQLTools.GetCountStarNode();
            Assert.AreEqual("functionType", count.Attributes["xsi:type"].Value);
            Assert.AreEqual("count", count.Attributes["Name"].Value);
            Assert.AreEqual("*", count.FirstChild.Attributes["Name"].Value);

            XmlNode star = ADQLTools.GetStarNode();
            Assert.IsTrue(ADQLTools.IsColumnRef(star));
            Assert.AreEqual("*", ADQLTools.GetColumn(star));

            XmlNode ident = ADQLTools.GetIdentNode();
            Assert.AreEqual("comparisonPredType", ident.Attributes["xsi:type"].Value);
            Assert.AreEqual("=", ident.Attributes["Comparison"].Value);
            Assert.AreEqual(2, ident.SelectNodes("Arg[@Value=\"1\"]").Count);

            XmlNode spacer = ADQLTools.GetSpacerSelectNode();
            Assert.IsTrue(ADQLTools.IsAliasRef(spacer));
            Assert.AreEqual(CONST.IGNORE_ALIAS, ADQLTools.GetAlias(spacer));

            // The argument becomes the alias of the include node only. The cross-match clause
            // carries a sigma of 3.5 whatever the argument is.
            XmlNode xmatch = ADQLTools.CreateXMatchClause("up");
            Assert.AreEqual(ADQL.XMATCH, xmatch.Attributes["xsi:type"].Value);
            Assert.AreEqual("3.5", xmatch.Attributes[ADQL.SIGMA].Value);
            XmlNode include = ADQLTools.CreateXMatchNodeClause("up");
            Assert.AreEqual(ADQL.X_INCLUDE, include.Attributes["xsi:type"].Value);
            Assert.AreEqual("up", ADQLTools.GetAlias(include));
        }

        [Test]
        public void BuilderAddsArchiveTableUnderFreshAliasAndSkipsDuplicateColumn() {
            // Aliases a and B are already taken, and the expected c shows that the upper-case B
            // still counts as taken. The new entry appears as RADIOSKY:catalog.
            XmlDocument doc = ADQLTools.LoadXmlDoc(ADQLTools.Sql2ADQL("select a.ra from OPTSKY:PhotoObj a, IRSKY:psc B"));
            string alias = BuilderTools.AddArchiveTable(doc, "RADIOSKY", "catalog");
            Assert.AreEqual("c", alias);
            Assert.AreEqual("RADIOSKY", ADQLTools.GetNode(ADQLTools.GetTableFromAlias(doc, "c")));

            // A.RA matches the existing a.ra regardless of case, so nothing is added for it, and
            // only c.flux joins the select list.
            BuilderTools.AddSelectCol(doc, "A", "RA");
            BuilderTools.AddSelectCol(doc, alias, "flux");
            Assert.AreEqual("SELECT a.ra, c.flux FROM OPTSKY:PhotoObj a, IRSKY:psc B, RADIOSKY:catalog c",
                ADQLTools.Xml2ADQL(doc).ToString());
            // AddStringCondition works on plain text. Per the expected string, IDENT_QRY ends in
            // where 1=1 and the condition is appended after it with AND.
            Assert.AreEqual("Select t.col From Tab t where 1=1 AND t.col > 0", BuilderTools.AddStringCondition(CONST.IDENT_QRY, "t.col > 0"));
        }

        [Test]
        public void DumpExecPlanPrintsEachElement() {
            // DumpExecPlan prints LogURL under the label PortalURL, then each element's target.
            // The statement is broken onto lines after each select column and before FROM, WHERE
            // and each AND, followed by one indented line per host.
            ExecPlan plan = new ExecPlan();
            plan.LogURL = "http://127.0.0.1:8080/log";
            PlanElement p = new PlanElement();
            p.Target = "OPTSKY";
            p.Statement = ADQLTools.Sql2ADQL("select a.ra, a.dec from OPTSKY:PhotoObj a where a.r < 18 and a.g < 19");
            p.Hosts = new string[] { "node1", "node2" };
            plan.PlanElements = new PlanElement[] { p };
            StringWriter w = new StringWriter();
            ADQLTools.DumpExecPlan(plan, w);
            string s = w.ToString();
            StringAssert.Contains("PortalURL:\thttp://127.0.0.1:8080/log", s);
            StringAssert.Contains("\tTARGET:\tOPTSKY", s);
            StringAssert.Contains("SELECT a.ra,\n\t a.dec \nFROM OPTSKY:PhotoObj a \nWHERE a.r < 18 \n\tAND a.g < 19", s);
            // Carriage returns are stripped before comparing, because the writer's line ending
            // follows the platform and may be CRLF.
            StringAssert.Contains("\t\tnode1\n\t\tnode2", s.Replace("\r", ""));
        }

        [Test]
        public void BadSqlFailsNamingTheToken() {
            // Each case pairs bad input with text its error message must contain: the offending
            // token in quotes, or "end of query" when the input stops early.
            foreach (string[] c in new string[][] {
                new string[] { "select a.ra from where a.r < 18", "'where'" },
                new string[] { "select a.ra from t a where a.r < < 18", "'<'" },
                new string[] { "select a.ra from t a where xmatch(a, b)", "end of query" } }) {
                try {
                    ADQLTools.Sql2ADQL(c[0]);
                    Assert.Fail("parsed: " + c[0]);
                } catch (AssertionException) {
                    throw;
                } catch (Exception e) {
                    StringAssert.Contains(c[1], e.Message);
                }
            }
        }
    }
}
