/*
 * Parses SQL into the ADQL selectType object model and moves it through XmlDocument form, where
 * XPath queries find and edit tables, columns, aliases and conditions. LoadXmlDoc serializes an
 * object and, when the default namespace hides the Select root from unprefixed XPath, reloads it
 * with that namespace removed. Xml2ADQL puts the namespace back before deserializing, so the two
 * are used as a pair around any edits. New nodes are made by parsing a small template query,
 * taking one node from the result and importing it into the target document. It also wraps result
 * data for upload and writes debug dumps.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;

using net.taltaza;
using net.taltaza.adql;
using net.taltaza.data;

namespace net.taltaza {
    public class ADQLTools {
        /// <summary>
        /// Opening tag the serializer writes for a Select in the ADQL default namespace;
        /// Regex.Replace uses it as a pattern, so its text must match the serialized output exactly
        /// for the swap to happen.
        /// </summary>
        private const string realHeader = @"<Select xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns=""http://www.taltaza.net/xml/ADQL/v0.9"">";
        /// <summary>
        /// Same tag without the default namespace, so element names in the reloaded document are
        /// unqualified and plain XPath such as Select/From matches them.
        /// </summary>
        private const string fakeHeader = @"<Select xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"">";

        public const string SELECT = "Select/SelectionList";

        /// <summary>
        /// Accepts either a VOData subtype or the raw DataSet or VOTABLE it carries and wraps it in
        /// the matching DataWrapper; any other type throws, and null throws too because o.GetType()
        /// runs in the final branch.
        /// </summary>
        public static DataWrapper GetDataWrapper(object o) {
            if (o is DataSetData) {
                DataSetData data = (DataSetData)o;
                return new DataSetWrapper(data.DataSet);
            } else if (o is VOTableData) {
                VOTableData data = (VOTableData)o;
                return new VOTableWrapper(data.VOTABLE);
            } else if (o is DataSet) {
                return new DataSetWrapper((DataSet)o);
            } else if (o is net.taltaza.VOTable.VOTABLE) {
                return new VOTableWrapper((net.taltaza.VOTable.VOTABLE)o);
            } else throw new Exception("Unknown VOData Type: " + o.GetType().Name);
        }

        /// <summary>
        /// Deep copy by serializing to XML text and reading it back, so only the members
        /// XmlSerializer writes survive in the copy.
        /// </summary>
        public static object CopyXMLObject(object o) {
            XmlSerializer s = new XmlSerializer(o.GetType());
            StringWriter writer = new StringWriter();
            s.Serialize(writer, o);
            return s.Deserialize(new StringReader(writer.ToString()));
        }

        public static void DumpXML(object o) { DumpXML(o, Console.Out); }

        /// <summary>
        /// XmlTextWriter defaults to no indentation, so the dump comes out without line breaks
        /// between elements.
        /// </summary>
        public static void DumpXML(object o, TextWriter writer) {
            XmlSerializer serializer = new XmlSerializer(o.GetType());
            serializer.Serialize(new XmlTextWriter(writer), o);
        }


        /// <summary>
        /// Searches the whole From clause for archive tables at any depth; throws
        /// NullReferenceException when the document has no Select/From, since GetFromClause then
        /// returns null.
        /// </summary>
        public static XmlNodeList GetFromTables(XmlDocument doc) {
            return GetFromClause(doc).SelectNodes(".//*[@*=\"archiveTableType\"]");
        }
        public static XmlNode GetFromClause(XmlDocument doc) {
            return doc.SelectSingleNode("Select/From");
        }

        /// <summary>
        /// The predicate [@*="..."] holds when any attribute has that value, which is how these
        /// queries test the xsi:type without binding the xsi prefix. Only direct children of the
        /// selection list match here, so references nested in expressions are skipped.
        /// </summary>
        public static XmlNodeList GetSelectColumnNodes(XmlDocument doc) {
            return doc.SelectNodes("Select/SelectionList/*[@*=\"columnReferenceType\"]");
        }

        /// <summary>
        /// The // step also finds column references nested inside functions or expressions in the
        /// selection list.
        /// </summary>
        public static XmlNodeList GetAllSelectColumnRefs(XmlDocument doc)
        {
            return doc.SelectNodes("Select/SelectionList//*[@*=\"columnReferenceType\"]");
        }

        public static XmlNodeList GetAliasedSelectRefs(XmlDocument doc) {
            return doc.SelectNodes("Select/SelectionList/*[@*=\"aliasSelectionItemType\"]");
        }
        public static XmlNode GetSelectionList(XmlDocument doc) {
            return doc.SelectSingleNode(SELECT);
        }
        public static XmlNodeList GetWhereColumns(XmlDocument doc) {
            return doc.SelectNodes("Select/Where//*[@*=\"columnReferenceType\"]");
        }
        /// <summary>
        /// Keeps each Condition under Where that has at least one attribute whose value differs
        /// from intersectionSearchType, because XPath != over an attribute set is true when any
        /// member differs.
        /// </summary>
        public static XmlNodeList GetWhereConditions(XmlDocument doc) {
            return doc.SelectNodes("Select/Where//Condition[@*!=\"intersectionSearchType\"]");
        }
        /// <summary>
        /// Finds star items anywhere in the selection list, both bare * and alias-qualified forms
        /// as long as Name is "*".
        /// </summary>
        public static XmlNodeList GetSelectStars(XmlDocument doc) {
            return doc.SelectNodes("Select/SelectionList//Item[@Name=\"*\" and @*=\"columnReferenceType\"]");
        }
        /// <summary>
        /// Starts with // so GroupBy and OrderBy are found anywhere in the document, including
        /// nested selects.
        /// </summary>
        public static XmlNodeList GetByClauses(XmlDocument doc) {
            return doc.SelectNodes("//*[name()=\"GroupBy\" or name() = \"OrderBy\"]");
        }
        /// <summary>
        /// Template node: parses a fixed count(*) query and returns its first select item; the
        /// table name only satisfies the parser. The node belongs to a new document, so callers
        /// must ImportNode it before inserting it elsewhere.
        /// </summary>
        public static XmlNode GetCountStarNode() {
            string sql = "select count(*) from tabas a";
            selectType adql = Sql2ADQL(sql);
            XmlDocument doc = LoadXmlDoc(adql);
            return doc.SelectSingleNode("Select/SelectionList/Item");
        }
        /// <summary>
        /// Returns the 1=1 condition parsed from CONST.IDENT_QRY; NullNode uses it as an
        /// always-true replacement.
        /// </summary>
        public static XmlNode GetIdentNode() {
            selectType adql = Sql2ADQL(CONST.IDENT_QRY);
            XmlDocument doc = LoadXmlDoc(adql);
            return doc.SelectSingleNode("Select/Where/Condition");
        }
        /// <summary>
        /// Same template approach as GetCountStarNode, yielding an unqualified select-star item.
        /// </summary>
        public static XmlNode GetStarNode() {

            string sql = "select * from tab a";

            selectType adql = Sql2ADQL(sql);
            XmlDocument doc = LoadXmlDoc(adql);
            return doc.SelectSingleNode("Select/SelectionList/Item");

        }
        public static XmlNode GetSpacerSelectNode() {

            // The alias equals CONST.IGNORE_ALIAS, giving a select item for the constant -1 under
            // that name.
            string sql = "select (-1) as no_column_specified from tab a";

            selectType adql = Sql2ADQL(sql);
            XmlDocument doc = LoadXmlDoc(adql);
            return doc.SelectSingleNode("Select/SelectionList/Item");
        }
        /// <summary>
        /// alias is pasted into the SQL text, so it must lex as an identifier or parsing fails;
        /// only the xMatchType node under Where is returned, without the comparison value.
        /// </summary>
        public static XmlNode CreateXMatchClause(string alias) {
            string sql = "select " + alias + ".* from asldjfask a where xmatch(" + alias + ") < 3.5";
            selectType adql = Sql2ADQL(sql);
            XmlDocument doc = LoadXmlDoc(adql);
            return doc.SelectSingleNode("Select/Where/*[@*=\"xMatchType\"]");
        }
        public static XmlNode CreateXMatchNodeClause(string alias) {
            XmlNode node = CreateXMatchClause(alias);

            // Takes the first includeTableType element inside the clause, the entry that carries
            // alias.
            return node.SelectSingleNode(".//*[@*=\"includeTableType\"]");
        }
        /// <summary>
        /// Produces a columnReferenceType item whose Table is alias and Name is column; e.g. alias
        /// a and column ra give a.ra.
        /// </summary>
        public static XmlNode GetSelectColumnNode(string alias, string column) {
            string sql = "select " + alias + "." + column + " from tab " + alias;
            selectType adql = Sql2ADQL(sql);
            XmlDocument doc = LoadXmlDoc(adql);
            return doc.SelectSingleNode("Select/SelectionList/Item");
        }
        public static XmlNode GetXMatchClause(XmlDocument doc) {
            return doc.SelectSingleNode("Select/Where//*[@*=\"xMatchType\"]");
        }
        public static XmlNode GetAliasColumn(string table, string col, string alias) {
            // The same string serves as the AS name and as the FROM alias, while table supplies
            // the column qualifier.
            string sql = "select " + table + "." + col + " as " + alias + " from tab " + alias;
            selectType adql = Sql2ADQL(sql);
            XmlDocument doc = LoadXmlDoc(adql);
            return doc.SelectSingleNode("Select/SelectionList/Item");
        }

        public static XmlNode GetRegionClause(XmlDocument doc) {
            // Returns the first region condition at any depth under Where, or null when there is
            // none.
            return doc.SelectSingleNode("Select/Where//Condition[@*=\"" + ADQL.REGION + "\"]");
        }
        /// <summary>
        /// Reverse of LoadXmlDoc: writes the document out, restores the default-namespace header
        /// where the stripped one is found, and deserializes a selectType. If the stripped header
        /// is absent, Replace leaves the text unchanged.
        /// </summary>
        public static object Xml2ADQL(XmlDocument doc) {
            StringWriter writer = new StringWriter();
            doc.WriteTo(new XmlTextWriter(writer));
            string s = writer.ToString();
            s = Regex.Replace(s, fakeHeader, realHeader);

            XmlSerializer ser = new XmlSerializer(typeof(selectType));
            return ser.Deserialize(new StringReader(s));
        }

        /// <summary>
        /// parser.sql() has to run first; the selectType is read from the parser only after the
        /// whole string is parsed.
        /// </summary>
        public static selectType Sql2ADQL(string sql) {
            SqlLexer lexer = new SqlLexer(new StringReader(sql));
            SqlParser parser = new SqlParser(lexer);
            parser.sql();
            return parser.adqlb.GetSelectType();
        }


        /// <summary>
        /// Swaps node for a copy of the 1=1 condition. The template is imported into doc first
        /// because ReplaceChild rejects a node owned by another document, and node must have a
        /// parent.
        /// </summary>
        public static void NullNode(XmlDocument doc, XmlNode node) {
            XmlNode ident = GetIdentNode();
            ident = doc.ImportNode(ident, true);
            XmlNode parent = node.ParentNode;
            parent.ReplaceChild(ident, node); //also removes the child
        }
        /// <summary>
        /// Example: a serialized selectType whose root carries the ADQL default namespace makes
        /// //Select find nothing, since unprefixed XPath names have no namespace, so the header is
        /// swapped for fakeHeader and the text reloaded. Text without that header loads once, or
        /// twice with the same content.
        /// </summary>
        public static XmlDocument LoadXmlDoc(object o) {
            string s = Object2XmlString(o);

            XmlDocument doc = new XmlDocument();
            doc.Load(new StringReader(s));
            XmlNodeList sel = doc.SelectNodes("//Select");
            if (sel.Count == 0) {
                s = Regex.Replace(s, realHeader, fakeHeader);
                doc.Load(new StringReader(s));
            }
            return doc;
        }
        /// <summary>
        /// StringWriter reports UTF-16, so the declaration says utf-16; loading it back through a
        /// StringReader ignores that encoding.
        /// </summary>
        public static string Object2XmlString(object o) {
            XmlSerializer s = new XmlSerializer(o.GetType());
            StringWriter writer = new StringWriter();
            s.Serialize(writer, o);
            return writer.ToString();
        }

        public static void DumpExecPlan(ExecPlan exec) { DumpExecPlan(exec, Console.Out); }

        /// <summary>
        /// Writes a banner, exec.LogURL, then for each PlanElement its Target, its statement
        /// pretty-printed by WebUtils.AutoFormatQuery, and one host per line.
        /// </summary>
        public static void DumpExecPlan(ExecPlan exec, TextWriter writer) {
            writer.WriteLine("===========>EXEC_PLAN_DUMP<============");
            writer.WriteLine("PortalURL:\t" + exec.LogURL);
            foreach (PlanElement p in exec.PlanElements) {
                writer.WriteLine("PlanElement===========>");
                writer.WriteLine("\tTARGET:\t" + p.Target);
                writer.WriteLine("\tSTATEMENT:\n----------------------------------\n" + WebUtils.AutoFormatQuery(p.Statement.ToString()) + "\n----------------------------------");

                writer.WriteLine("\tHOSTS:");
                foreach (string s in p.Hosts)
                    writer.WriteLine("\t\t" + s);
                writer.WriteLine("<======================");
            }
            writer.WriteLine("<=================================================>");
        }

        /// <summary>
        /// Picks the attribute holding the table alias by xsi:type: Alias for tables, Table for
        /// column references, As for aliased items, Name for include and drop entries. Elements
        /// with no xsi:type are accepted only when named Column. string.IsInterned returns null for
        /// a value absent from the intern pool, which falls to default and throws.
        /// </summary>
        public static string GetAlias(XmlNode n) {
            if (n.Attributes["xsi:type"] != null) {
                switch (string.IsInterned(n.Attributes["xsi:type"].Value)) {
                    case "tableType":
                    case "archiveTableType":
                        return n.Attributes["Alias"].Value;
                    case "columnReferenceType":
                        return n.Attributes["Table"].Value;
                    case "aliasSelectionItemType":
                        return n.Attributes["As"].Value;
                    case "includeTableType":
                    case "dropTableType":
                        return n.Attributes["Name"].Value;
                    default:
                        throw new Exception("Don't recognize type: " + n.Attributes["xsi:type"].Value);
                }
            }
            switch (string.IsInterned(n.Name)) {
                case "Column":
                    return n.Attributes["Table"].Value;
                default:
                    throw new Exception("Don't recognize type: " + n.Name);
            }
        }

        /// <summary>
        /// Writes the same attributes GetAlias reads but covers fewer types: tableType,
        /// includeTableType and dropTableType throw here.
        /// </summary>
        public static void SetAlias(XmlNode n, string alias) {
            if (n.Attributes["xsi:type"] != null) {
                switch (string.IsInterned(n.Attributes["xsi:type"].Value)) {
                    case "archiveTableType":
                        n.Attributes["Alias"].Value = alias;
                        return;
                    case "columnReferenceType":
                        n.Attributes["Table"].Value = alias;
                        return;
                    case "aliasSelectionItemType":
                        n.Attributes["As"].Value = alias;
                        return;
                    default:
                        throw new Exception("Don't recognize type: " + n.Attributes["xsi:type"].Value);
                }
            }

            switch (string.IsInterned(n.Name)) {
                case "Column":
                    n.Attributes["Table"].Value = alias;
                    return;
                default:
                    throw new Exception("Don't recognize type: " + n.Name);
            }
        }
        public static XmlNodeList GetColumnReferences(string prefix, XmlDocument doc) {
            return doc.SelectNodes(prefix + "*[@*=\"columnReferenceType\" or name()=\"Column\"]");
        }
        public static XmlNodeList GetColumnReferences(string prefix, XmlNode node) {
            return node.SelectNodes(prefix + "*[@*=\"columnReferenceType\"]");
        }
        public static XmlNodeList GetAliases(string prefix, XmlDocument doc) {
            return doc.SelectNodes(prefix + "*[@*=\"aliasSelectionItemType\"]");
        }
        /// <summary>
        /// Returns As for an aliased item and Name for a column reference or Column element; other
        /// types throw.
        /// </summary>
        public static string GetColumn(XmlNode n) {
            if (n.Attributes["xsi:type"] != null) {
                switch (string.IsInterned(n.Attributes["xsi:type"].Value)) {
                    case "aliasSelectionItemType":
                        return n.Attributes["As"].Value;
                    case "columnReferenceType":
                        return n.Attributes["Name"].Value;
                    default:
                        throw new Exception("Don't recognize type: " + n.Attributes["xsi:type"].Value);
                }
            }
            switch (string.IsInterned(n.Name)) {
                case "Column":
                    return n.Attributes["Name"].Value;
                default:
                    throw new Exception("Don't recognize type: " + n.Name);
            }
        }
        /// <summary>
        /// Replaces an aliased select item with a plain alias.col reference built from the template
        /// and imported into doc before the swap; the old item and its As name are dropped.
        /// </summary>
        public static void ConvertSelectAliasToColumn(XmlDocument doc, XmlNode aliasNode, string alias, string col) {
            XmlNode colNode = ADQLTools.GetSelectColumnNode(alias, col);
            XmlNode parent = aliasNode.ParentNode;
            colNode = doc.ImportNode(colNode, true);
            parent.ReplaceChild(colNode, aliasNode);
        }
        /// <summary>
        /// Mirrors GetColumn: writes As for aliased items and Name for column references or Column
        /// elements.
        /// </summary>
        public static void SetColumn(XmlNode n, string column) {

            if (n.Attributes["xsi:type"] != null) {
                switch (string.IsInterned(n.Attributes["xsi:type"].Value)) {
                    case "aliasSelectionItemType":
                        n.Attributes["As"].Value = column;
                        return;
                    case "columnReferenceType":
                        n.Attributes["Name"].Value = column;
                        return;
                    default:
                        throw new Exception("Don't recognize type: " + n.Attributes["xsi:type"].Value);
                }
            }
            switch (string.IsInterned(n.Name)) {
                case "Column":
                    n.Attributes["Name"].Value = column;
                    return;
                default:
                    throw new Exception("Don't recognize type: " + n.Name);
            }
        }
        /// <summary>
        /// Unlike GetAlias, reads xsi:type unconditionally, so a node without it throws
        /// NullReferenceException.
        /// </summary>
        public static string GetTable(XmlNode n) {
            switch (string.IsInterned(n.Attributes["xsi:type"].Value)) {
                case "archiveTableType":
                case "tableType":
                    return n.Attributes["Name"].Value;
                default:
                    throw new Exception("Don't recognize type: " + n.Attributes["xsi:type"].Value);
            }
        }
        /// <summary>
        /// Matches direct Table children of From on an exact, case-sensitive Alias; returns null
        /// when none matches.
        /// </summary>
        public static XmlNode GetTableFromAlias(XmlDocument doc, string alias) {
            return doc.SelectSingleNode("Select/From/Table[@Alias=\"" + alias + "\"]");
        }
        public static void SetTable(XmlNode n, string table) {
            switch (string.IsInterned(n.Attributes["xsi:type"].Value)) {
                case "archiveTableType":
                case "tableType":
                    n.Attributes["Name"].Value = table;
                    return;
                default:
                    throw new Exception("Don't recognize type: " + n.Attributes["xsi:type"].Value);
            }
        }
        /// <summary>
        /// Sets the Archive attribute, which only archiveTableType nodes have here; GetNode reads
        /// it back.
        /// </summary>
        public static void SetNode(XmlNode n, string node) {
            switch (string.IsInterned(n.Attributes["xsi:type"].Value)) {
                case "archiveTableType":
                    n.Attributes["Archive"].Value = node;
                    return;
                default:
                    throw new Exception("Don't recognize type: " + n.Attributes["xsi:type"].Value);
            }
        }

        /// <summary>
        /// Removes opening anchor tags that contain href and all closing anchor tags, keeping the
        /// link text, then trims; e.g. ' &lt;a href="x"&gt;Name&lt;/a&gt; ' becomes 'Name'. Other
        /// tags stay.
        /// </summary>
        public static string striphtml(string s) {
            s = Regex.Replace(s, @"<a[^>]+href+[^>]+>", "", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"</a>", "", RegexOptions.IgnoreCase);
            return s.Trim();
        }

        /// <summary>
        /// Tries single letters from a upward and returns the first that no archive table alias in
        /// From equals, ignoring case. Example: aliases a and B reject a and b, so c is returned.
        /// The node list is read once and reused on each pass.
        /// </summary>
        public static string GetNewAlias(XmlDocument doc) {
            XmlNodeList from = GetFromTables(doc);
            char c = (char)('a' - 1);
            bool success = false;
            while (!success) {
                success = true;
                c++;
                string cs = new string(c, 1);
                foreach (XmlNode n in from) {
                    string alias = GetAlias(n);
                    if (string.Compare(alias, cs, StringComparison.OrdinalIgnoreCase) == 0)
                        success = false;
                }
            }
            return new string(c, 1);
        }


        public static string GetNode(XmlNode n) {
            switch (string.IsInterned(n.Attributes["xsi:type"].Value)) {
                case "archiveTableType":
                    return n.Attributes["Archive"].Value;
                default:
                    throw new Exception("Don't recognize type: " + n.Attributes["xsi:type"].Value);
            }
        }

        /// <summary>
        /// Both checks read xsi:type directly, so a node without it throws NullReferenceException.
        /// </summary>
        public static bool IsColumnRef(XmlNode n) {
            return n.Attributes["xsi:type"].Value.CompareTo("columnReferenceType") == 0;
        }
        public static bool IsAliasRef(XmlNode n) {
            return n.Attributes["xsi:type"].Value.CompareTo("aliasSelectionItemType") == 0;
        }

        /// <summary>
        /// Rejects a null or empty into before wrapping data and loading it through DBUtil on the
        /// given command.
        /// </summary>
        public static void UploadVOData(VOData data, string into, SqlCommand com) {
            if (into == null || into.Length <= 0)
                throw new Exception("table name cannot be null");

            DataWrapper dw = GetDataWrapper(data);

            DBUtil.LoadDataWrapper(dw, com, into);
        }
        public static void QuickTableDump(VOData data) { QuickTableDump(data, Console.Out); }

        /// <summary>
        /// Types other than DataSetData and ErrorData write nothing.
        /// </summary>
        public static void QuickTableDump(VOData data, TextWriter writer) {
            if (data is DataSetData) {
                DataSet ds = (data as DataSetData).DataSet;
                QuickDataSetDump(ds, writer);
            } else if (data is ErrorData) {
                ErrorData err = data as ErrorData;
                writer.WriteLine(err.Error);
            }
        }
        /// <summary>
        /// Writes the first table's row count in braces and its column names between banner lines;
        /// the DataSet needs at least one table.
        /// </summary>
        public static void QuickDataSetDump(DataSet ds, TextWriter writer) {
            writer.WriteLine("$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$");
            writer.Write("{" + ds.Tables[0].Rows.Count + "} ");
            foreach (DataColumn c in ds.Tables[0].Columns)
                writer.Write(c.ColumnName + " ");
            writer.WriteLine();
            int i;
            for (i = 0; i < 0; i++) {
                int j = 0;
                for (; j < ds.Tables[0].Columns.Count; j++)
                    writer.Write(ds.Tables[0].Rows[i][j] + " ");
                writer.WriteLine();
            }
            writer.WriteLine("$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$");
        }

        /// <summary>
        /// Matches on attribute values, not names: passing ADQL.REGION finds every element with any
        /// attribute equal to regionSearchType. The same doc is edited in place and returned.
        /// </summary>
        public static XmlDocument RemoveAllElementsWithAttribute(XmlDocument doc, string attribute) {
            XmlNodeList regs = doc.SelectNodes("//*[@*=\"" + attribute + "\"]");
            // Each matching element is swapped for the "1=1" identity condition rather than
            // removed, so the parent keeps a valid operand. Count reads the whole list first, since
            // a replacement stops a list that is still being read.
            for (int i = 0; i < regs.Count; i++)
                NullNode(doc, regs[i]);
            return doc;
        }
        /// <summary>
        /// ancestor-or-self lists elements root first, e.g. /Select/Where/Condition; the document
        /// node is not an element and adds nothing.
        /// </summary>
        public static string GetPathFromNode(XmlNode baseNode) {
            string s = "";
            XmlNodeList nl = baseNode.SelectNodes("ancestor-or-self::*");
            foreach (XmlNode baseN in nl)
                s += "/" + baseN.Name;

            return s;
        }

        public static string GetFullColumnPath(XmlNode n) {
            string colPath = "[@Table=\"" + GetAlias(n) + "\" and @Name=\"" + GetColumn(n) + "\"]";
            return GetPathFromNode(n) + colPath;
        }

    }
}
