/*
 * Defines the XML-serialisable tree that SqlParser builds for a query and that turns back into SQL
 * text. selectType is the root, and each clause, expression and condition is a class typed in the
 * NS namespace. The abstract bases list their subclasses with XmlInclude so that XmlSerializer can
 * write and read them as xsi:type variants. Every node's ToString rebuilds its own SQL fragment
 * recursively, using Join for lists, so ToString on the root prints the whole query. Parentheses
 * come only from closedExprType and closedSearchType nodes.
 */
using System.Xml;
using System.Xml.Serialization;

namespace net.taltaza.adql {
    /// <summary>
    /// An ADQL query as XmlSerializer writes it: the Select document whose paths and xsi:type
    /// names (ADQL.cs) ADQLTools reads. ToString() gives the query back as SQL, in the ADQL form
    /// the parser reads (archive:table, REGION(...), XMATCH(...)).
    /// </summary>
    [XmlRoot("Select", Namespace = selectType.NS), XmlType(Namespace = selectType.NS)]
    public class selectType {
        /// <summary>
        /// Namespace shared by every XmlType and the root; changing it changes the element names
        /// XmlSerializer writes and expects.
        /// </summary>
        public const string NS = "http://www.taltaza.net/xml/ADQL/v0.9";

        public restrictType Restrict;
        /// <summary>
        /// XmlArrayItem names each array element, for example Item elements inside SelectionList.
        /// </summary>
        [XmlArrayItem("Item")] public selectionItemType[] SelectionList;
        [XmlArrayItem("Table")] public fromTableType[] From;
        public whereType Where;
        [XmlArrayItem("Column")] public columnReferenceType[] GroupBy;
        [XmlArrayItem("Column")] public orderColumnType[] OrderBy;

        public override string ToString() {
            // TOP and its trailing space appear only when Restrict is set, giving text such as
            // SELECT TOP 10 a, t.b AS x FROM arc:photo t.
            string s = "SELECT " + (Restrict == null ? "" : "TOP " + Restrict.Top + " ") + Join(", ", SelectionList) + " FROM " + Join(", ", From);
            if (Where != null) s += " WHERE " + Where.Condition;
            if (GroupBy != null) s += " GROUP BY " + Join(", ", GroupBy);
            if (OrderBy != null) s += " ORDER BY " + Join(", ", OrderBy);
            return s;
        }

        /// <summary>
        /// A null array gives an empty string; elements use their own ToString and are separated by
        /// sep, so a and b joined with a comma give a, b.
        /// </summary>
        internal static string Join(string sep, object[] items) {
            string s = "";
            if (items != null)
                for (int i = 0; i < items.Length; i++)
                    s += (i > 0 ? sep : "") + items[i];
            return s;
        }
    }

    /// <summary>TOP n. (The Select root carries no attributes: ADQLTools matches its start tag as text.)</summary>
    [XmlType(Namespace = selectType.NS)]
    public class restrictType {
        /// <summary>
        /// Kept as the token text, not parsed as a number.
        /// </summary>
        [XmlAttribute] public string Top;
    }

    [XmlType(Namespace = selectType.NS)]
    public class whereType {
        /// <summary>
        /// The root of the WHERE tree; the WHERE keyword is written by selectType.ToString.
        /// </summary>
        public searchType Condition;
    }

    // ---- selection items and expressions

    [XmlType(Namespace = selectType.NS)]
    [XmlInclude(typeof(aliasSelectionItemType)), XmlInclude(typeof(scalarExpressionType))]
    public abstract class selectionItemType { }

    [XmlType(Namespace = selectType.NS)]
    public class aliasSelectionItemType : selectionItemType {
        [XmlAttribute] public string As;
        public scalarExpressionType Expression;
        /// <summary>
        /// Always prints AS, even when the query left it out.
        /// </summary>
        public override string ToString() { return Expression + " AS " + As; }
    }

    /// <summary>
    /// Every expression subclass must be listed here for XmlSerializer to handle it through a
    /// base-typed field such as Arg.
    /// </summary>
    [XmlType(Namespace = selectType.NS)]
    [XmlInclude(typeof(columnReferenceType)), XmlInclude(typeof(numberType)), XmlInclude(typeof(stringType)),
     XmlInclude(typeof(binaryExprType)), XmlInclude(typeof(unaryExprType)), XmlInclude(typeof(closedExprType)),
     XmlInclude(typeof(functionType))]
    public abstract class scalarExpressionType : selectionItemType { }

    /// <summary>Table holds the alias (or table name) before the dot; Name "*" stands for all columns.</summary>
    [XmlType(Namespace = selectType.NS)]
    public class columnReferenceType : scalarExpressionType {
        [XmlAttribute] public string Table;
        [XmlAttribute] public string Name;
        /// <summary>
        /// A null Table omits the dot, so * alone prints as *.
        /// </summary>
        public override string ToString() { return (Table == null ? "" : Table + ".") + Name; }
    }

    [XmlType(Namespace = selectType.NS)]
    public class orderColumnType : columnReferenceType {
        [XmlAttribute] public string Order; // ASC, DESC or none
        public override string ToString() { return base.ToString() + (Order == null ? "" : " " + Order); }
    }

    [XmlType(Namespace = selectType.NS)]
    public class numberType : scalarExpressionType {
        /// <summary>
        /// Holds the number text exactly as the lexer read it.
        /// </summary>
        [XmlAttribute] public string Value;
        public override string ToString() { return Value; }
    }

    [XmlType(Namespace = selectType.NS)]
    public class stringType : scalarExpressionType {
        [XmlAttribute] public string Value;
        /// <summary>
        /// Doubles embedded quotes again, undoing the lexer's collapse, so it's prints as 'it''s'.
        /// </summary>
        public override string ToString() { return "'" + Value.Replace("'", "''") + "'"; }
    }

    [XmlType(Namespace = selectType.NS)]
    public class binaryExprType : scalarExpressionType {
        [XmlAttribute] public string Oper;
        [XmlElement("Arg")] public scalarExpressionType[] Arg;
        /// <summary>
        /// The parser always gives two Args; no parentheses are added, so grouping survives only
        /// through closedExprType.
        /// </summary>
        public override string ToString() { return Arg[0] + " " + Oper + " " + Arg[1]; }
    }

    [XmlType(Namespace = selectType.NS)]
    public class unaryExprType : scalarExpressionType {
        [XmlAttribute] public string Oper;
        public scalarExpressionType Arg;
        /// <summary>
        /// No space between sign and operand, so the output reads -a.
        /// </summary>
        public override string ToString() { return Oper + Arg; }
    }

    [XmlType(Namespace = selectType.NS)]
    public class closedExprType : scalarExpressionType {
        public scalarExpressionType Arg;
        public override string ToString() { return "(" + Arg + ")"; }
    }

    /// <summary>A function call; count(*) has one Arg, a columnReferenceType named "*".</summary>
    [XmlType(Namespace = selectType.NS)]
    public class functionType : scalarExpressionType {
        [XmlAttribute] public string Name;
        [XmlElement("Arg")] public scalarExpressionType[] Arg;
        /// <summary>
        /// count(*) prints as count(*) because the * column has no table, and a null Arg prints as
        /// f().
        /// </summary>
        public override string ToString() { return Name + "(" + selectType.Join(", ", Arg) + ")"; }
    }

    // ---- from

    [XmlType(Namespace = selectType.NS)]
    [XmlInclude(typeof(tableType)), XmlInclude(typeof(archiveTableType))]
    public abstract class fromTableType { }

    [XmlType(Namespace = selectType.NS)]
    public class tableType : fromTableType {
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Alias;
        /// <summary>
        /// The alias is printed without AS.
        /// </summary>
        public override string ToString() { return Name + (Alias == null ? "" : " " + Alias); }
    }

    [XmlType(Namespace = selectType.NS)]
    public class archiveTableType : tableType {
        [XmlAttribute] public string Archive;
        /// <summary>
        /// Prints arc:photo p for Archive arc, Name photo and Alias p.
        /// </summary>
        public override string ToString() { return Archive + ":" + base.ToString(); }
    }

    // ---- where conditions

    [XmlType(Namespace = selectType.NS)]
    [XmlInclude(typeof(intersectionSearchType)), XmlInclude(typeof(unionSearchType)), XmlInclude(typeof(notSearchType)),
     XmlInclude(typeof(closedSearchType)), XmlInclude(typeof(comparisonPredType)), XmlInclude(typeof(betweenPredType)),
     XmlInclude(typeof(likePredType)), XmlInclude(typeof(inclusiveSearchType)), XmlInclude(typeof(nullPredType)),
     XmlInclude(typeof(regionSearchType)), XmlInclude(typeof(xMatchType))]
    public abstract class searchType { }

    /// <summary>AND of its two conditions.</summary>
    [XmlType(Namespace = selectType.NS)]
    public class intersectionSearchType : searchType {
        [XmlElement("Condition")] public searchType[] Condition;
        /// <summary>
        /// Joins the conditions with AND and adds no parentheses, which matches the parser's
        /// precedence.
        /// </summary>
        public override string ToString() { return selectType.Join(" AND ", Condition); }
    }

    /// <summary>OR of its two conditions.</summary>
    [XmlType(Namespace = selectType.NS)]
    public class unionSearchType : searchType {
        [XmlElement("Condition")] public searchType[] Condition;
        /// <summary>
        /// Printing a OR b AND c needs no parentheses because the parser nests the AND under the
        /// OR.
        /// </summary>
        public override string ToString() { return selectType.Join(" OR ", Condition); }
    }

    [XmlType(Namespace = selectType.NS)]
    public class notSearchType : searchType {
        public searchType Condition;
        /// <summary>
        /// Prints NOT followed by its condition with no added parentheses.
        /// </summary>
        public override string ToString() { return "NOT " + Condition; }
    }

    [XmlType(Namespace = selectType.NS)]
    public class closedSearchType : searchType {
        public searchType Condition;
        /// <summary>
        /// The parentheses kept from the query text.
        /// </summary>
        public override string ToString() { return "(" + Condition + ")"; }
    }

    [XmlType(Namespace = selectType.NS)]
    public class comparisonPredType : searchType {
        [XmlAttribute] public string Comparison;
        [XmlElement("Arg")] public scalarExpressionType[] Arg;
        /// <summary>
        /// Both sides are printed around the operator as stored, for example a != 1.
        /// </summary>
        public override string ToString() { return Arg[0] + " " + Comparison + " " + Arg[1]; }
    }

    /// <summary>Arg[0] [NOT] BETWEEN Arg[1] AND Arg[2].</summary>
    [XmlType(Namespace = selectType.NS)]
    public class betweenPredType : searchType {
        /// <summary>
        /// Serialized as an XML attribute; false omits NOT from the printed text.
        /// </summary>
        [XmlAttribute] public bool Not;
        [XmlElement("Arg")] public scalarExpressionType[] Arg;
        public override string ToString() { return Arg[0] + (Not ? " NOT" : "") + " BETWEEN " + Arg[1] + " AND " + Arg[2]; }
    }

    [XmlType(Namespace = selectType.NS)]
    public class likePredType : searchType {
        [XmlAttribute] public bool Not;
        [XmlElement("Arg")] public scalarExpressionType[] Arg;
        public override string ToString() { return Arg[0] + (Not ? " NOT" : "") + " LIKE " + Arg[1]; }
    }

    /// <summary>Arg [NOT] IN (Set).</summary>
    [XmlType(Namespace = selectType.NS)]
    public class inclusiveSearchType : searchType {
        [XmlAttribute] public bool Not;
        public scalarExpressionType Arg;
        [XmlArrayItem("Item")] public scalarExpressionType[] Set;
        /// <summary>
        /// An empty or null Set prints as IN ().
        /// </summary>
        public override string ToString() { return Arg + (Not ? " NOT" : "") + " IN (" + selectType.Join(", ", Set) + ")"; }
    }

    [XmlType(Namespace = selectType.NS)]
    public class nullPredType : searchType {
        [XmlAttribute] public bool Not;
        public scalarExpressionType Arg;
        /// <summary>
        /// NOT goes after IS, as in a IS NOT NULL.
        /// </summary>
        public override string ToString() { return Arg + " IS " + (Not ? "NOT " : "") + "NULL"; }
    }

    /// <summary>REGION('...'): the region text as written between the quotes.</summary>
    [XmlType(Namespace = selectType.NS)]
    public class regionSearchType : searchType {
        public string Region;
        /// <summary>
        /// Doubles any quote back, so the printed region reads like the original literal.
        /// </summary>
        public override string ToString() { return "REGION('" + Region.Replace("'", "''") + "')"; }
    }

    /// <summary>XMATCH(a, b, !c) &lt; Sigma: the aliases to match (include) or exclude (drop, "!").</summary>
    [XmlType(Namespace = selectType.NS)]
    public class xMatchType : searchType {
        [XmlAttribute] public string Nature;
        /// <summary>
        /// A double, although the parser read it from a Number token's text.
        /// </summary>
        [XmlAttribute] public double Sigma;
        [XmlElement("Table")] public xMatchTableAliasType[] Table;
        /// <summary>
        /// XmlConvert prints Sigma in invariant form, matching how the parser read it: 3.5 stays
        /// 3.5.
        /// </summary>
        public override string ToString() { return "XMATCH(" + selectType.Join(", ", Table) + ") " + Nature + " " + XmlConvert.ToString(Sigma); }
    }

    [XmlType(Namespace = selectType.NS)]
    [XmlInclude(typeof(includeTableType)), XmlInclude(typeof(dropTableType))]
    public abstract class xMatchTableAliasType {
        /// <summary>
        /// The alias name shared by both variants; only ToString tells include and drop apart.
        /// </summary>
        [XmlAttribute] public string Name;
    }

    [XmlType(Namespace = selectType.NS)]
    public class includeTableType : xMatchTableAliasType {
        public override string ToString() { return Name; }
    }

    [XmlType(Namespace = selectType.NS)]
    public class dropTableType : xMatchTableAliasType {
        /// <summary>
        /// The ! prefix is what the parser reads as a drop entry.
        /// </summary>
        public override string ToString() { return "!" + Name; }
    }
}
