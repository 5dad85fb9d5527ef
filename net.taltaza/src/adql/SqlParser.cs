/*
 * Parses the portal's ADQL/SQL subset into the selectType tree. SqlLexer reads the whole text and
 * hands out tokens one at a time. SqlParser's constructor pulls every token up front, ending with
 * one End token, and sql() then walks that list by index p with recursive descent and stores the
 * finished tree in adqlb. Keywords are ordinary Name tokens matched case-insensitively, and a
 * reserved list keeps them from being read as column, table or alias names. Any mismatch throws an
 * Exception naming the offending token and its character position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace net.taltaza.adql {
    /// <summary>
    /// End is produced when the input is used up; the parser keeps it as the last token and relies
    /// on it for lookahead.
    /// </summary>
    public enum TokenType { Name, Number, String, Symbol, End }

    /// <summary>
    /// Pos is the character offset where the token starts. For a String token, Text is the unquoted
    /// content; for every other type it is the exact source slice.
    /// </summary>
    public class Token {
        public TokenType Type;
        public string Text;
        public int Pos;
    }

    /// <summary>Splits ADQL/SQL text into names, numbers, 'strings' and operator symbols.</summary>
    public class SqlLexer {
        private string text;
        /// <summary>
        /// Offset of the next unread character; it only ever moves forward.
        /// </summary>
        private int pos;

        public SqlLexer(TextReader r) { text = r.ReadToEnd(); }

        /// <summary>
        /// True when i is inside the text and holds a letter, digit, _, #, @ or $; an index past
        /// the end gives false, so callers can probe one beyond the last character.
        /// </summary>
        private bool NameChar(int i) {
            return i < text.Length && (char.IsLetterOrDigit(text[i]) || "_#@$".IndexOf(text[i]) > -1);
        }

        public Token NextToken() {
            while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
            Token t = new Token();
            t.Pos = pos;
            if (pos >= text.Length) {
                t.Type = TokenType.End;
            } else if (char.IsDigit(text[pos]) || (text[pos] == '.' && pos + 1 < text.Length && char.IsDigit(text[pos + 1]))) {
                t.Type = TokenType.Number;
                while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.')) pos++;
                // An exponent is taken only when e or E is followed by a digit or sign: in 2E-3
                // the two characters E and - are skipped, then the trailing digits are consumed.
                if (pos + 1 < text.Length && char.ToLower(text[pos]) == 'e' && (char.IsDigit(text[pos + 1]) || "+-".IndexOf(text[pos + 1]) > -1)) {
                    pos += 2;
                    while (pos < text.Length && char.IsDigit(text[pos])) pos++;
                }
                // a name may start with digits (archive names such as 2MASS)
                if (NameChar(pos) && !char.IsDigit(text[pos])) {
                    // For 2MASS the 2 is read as a number, but M is a name character, so the type
                    // switches to Name and the rest is absorbed into one Name token 2MASS.
                    t.Type = TokenType.Name;
                    while (NameChar(pos)) pos++;
                }
            } else if (NameChar(pos)) {
                t.Type = TokenType.Name;
                while (NameChar(pos)) pos++;
            } else if (text[pos] == '\'') {
                // Quoted text: each doubled quote inside becomes one quote, so 'it''s' yields
                // it's; an opening quote with no closing one throws with the start position.
                t.Type = TokenType.String;
                string s = "";
                while (true) {
                    int end = text.IndexOf('\'', pos + 1);
                    if (end < 0) throw new Exception("Unterminated string starting at position " + t.Pos);
                    s += text.Substring(pos + 1, end - pos - 1);
                    pos = end + 1;
                    // The literal ends unless the closing quote is immediately followed by another
                    // quote, which marks an escaped quote and continues the string.
                    if (pos >= text.Length || text[pos] != '\'') break;
                    s += "'";
                }
                t.Text = s;
                // Returns early because Text must be the unquoted content, not the source slice
                // set at the end.
                return t;
            } else if (pos + 1 < text.Length && Array.IndexOf(new string[] { "<=", ">=", "<>", "!=" }, text.Substring(pos, 2)) > -1) {
                t.Type = TokenType.Symbol;
                pos += 2;
            } else if ("=<>+-*/%(),.:!;".IndexOf(text[pos]) > -1) {
                t.Type = TokenType.Symbol;
                pos++;
            } else {
                throw new Exception("Syntax error: unexpected character '" + text[pos] + "' at position " + pos);
            }
            // For Name, Number and Symbol tokens, Text is exactly the characters consumed since
            // Pos.
            t.Text = text.Substring(t.Pos, pos - t.Pos);
            return t;
        }
    }

    /// <summary>Holds the query tree the parser built.</summary>
    public class ADQLBuilder {
        /// <summary>
        /// Stays null until SqlParser.sql completes without throwing.
        /// </summary>
        private selectType select;
        internal void SetSelectType(selectType s) { select = s; }
        public selectType GetSelectType() { return select; }
    }

    /// <summary>
    /// Recursive descent parser for the SQL subset the portal writes: SELECT [TOP n] items FROM
    /// [archive:]table [alias], ... [WHERE condition] [GROUP BY columns] [ORDER BY columns [ASC|DESC]].
    /// Conditions: comparisons, AND, OR, NOT, parentheses, BETWEEN, LIKE, IN (list), IS [NOT] NULL,
    /// REGION('...') and XMATCH(a, b, !c) &lt; sigma. A syntax error throws, naming the token.
    /// </summary>
    public class SqlParser {
        /// <summary>
        /// Words in this list never count as names in IsName, so they cannot be tables, columns or
        /// aliases, and an optional alias check stops at keywords such as from or where.
        /// </summary>
        private static readonly string[] reserved = { "select", "top", "from", "where", "group", "order", "by", "and", "or",
            "not", "as", "between", "like", "in", "is", "null", "asc", "desc" };
        /// <summary>
        /// Accepted operators for comparisons and XMATCH; != and &lt;&gt; are kept as written, not
        /// converted to one form.
        /// </summary>
        private static readonly string[] comparisons = { "=", "<>", "!=", "<", ">", "<=", ">=" };

        public ADQLBuilder adqlb = new ADQLBuilder();
        private List<Token> tokens = new List<Token>();
        /// <summary>
        /// Index of the current token; it is moved back only by the parenthesis retry in Predicate.
        /// </summary>
        private int p;

        /// <summary>
        /// Tokenizes the whole query eagerly, so a lexer error throws here, before any parsing
        /// starts.
        /// </summary>
        public SqlParser(SqlLexer lexer) {
            Token t;
            do {
                t = lexer.NextToken();
                tokens.Add(t);
            } while (t.Type != TokenType.End);
        }

        /// <summary>
        /// Clauses are read in a fixed order: SELECT, TOP, items, FROM, WHERE, GROUP BY, ORDER BY.
        /// A clause written out of that order is left over and fails the end check.
        /// </summary>
        public void sql() {
            selectType s = new selectType();
            Expect("select");
            if (Accept("top")) {
                s.Restrict = new restrictType();
                // TOP accepts only a Number token, stored as its text.
                s.Restrict.Top = Take(TokenType.Number).Text;
            }
            List<selectionItemType> items = new List<selectionItemType>();
            do items.Add(SelectItem()); while (Accept(","));
            s.SelectionList = items.ToArray();
            Expect("from");
            List<fromTableType> tables = new List<fromTableType>();
            do tables.Add(TableRef()); while (Accept(","));
            s.From = tables.ToArray();
            if (Accept("where")) {
                s.Where = new whereType();
                s.Where.Condition = Or();
            }
            if (Accept("group")) {
                Expect("by");
                List<columnReferenceType> cols = new List<columnReferenceType>();
                do cols.Add(Column(new columnReferenceType())); while (Accept(","));
                s.GroupBy = cols.ToArray();
            }
            if (Accept("order")) {
                Expect("by");
                List<orderColumnType> cols = new List<orderColumnType>();
                do {
                    // The cast holds because Column fills and returns the orderColumnType object
                    // passed in.
                    orderColumnType c = (orderColumnType)Column(new orderColumnType());
                    // The direction is stored upper-cased; with neither keyword, Order stays null.
                    if (Is("asc") || Is("desc")) c.Order = tokens[p++].Text.ToUpper();
                    cols.Add(c);
                } while (Accept(","));
                s.OrderBy = cols.ToArray();
            }
            // One trailing semicolon is allowed, and anything else before End is an error: SELECT
            // a FROM t x y fails at y, since x was taken as the alias.
            Accept(";");
            if (Peek(0).Type != TokenType.End) throw Error();
            adqlb.SetSelectType(s);
        }

        private selectionItemType SelectItem() {
            // A bare * becomes a column reference with no table and Name *.
            if (Accept("*")) return Col(null, "*");
            // t.* is recognised by three-token lookahead before expression parsing, because Name
            // would reject * as a column name.
            if (IsName(0) && Is(".", 1) && Is("*", 2)) {
                string table = Name();
                p += 2;
                return Col(table, "*");
            }
            scalarExpressionType e = Expr();
            // An alias may follow with or without AS; because reserved words are not names, SELECT
            // a FROM stops at FROM instead of taking it as an alias.
            if (Accept("as") || IsName(0)) {
                aliasSelectionItemType a = new aliasSelectionItemType();
                a.Expression = e;
                a.As = Name();
                return a;
            }
            return e;
        }

        /// <summary>
        /// Reads archive:table, dotted names such as db.dbo.t joined back with dots, and an
        /// optional alias; arc:photo p gives an archiveTableType with Archive arc, Name photo and
        /// Alias p.
        /// </summary>
        private fromTableType TableRef() {
            tableType t = new tableType();
            string name = Name();
            if (Accept(":")) {
                archiveTableType at = new archiveTableType();
                at.Archive = name;
                name = Name();
                // t is replaced so the archive variant is what gets returned.
                t = at;
            }
            while (Accept(".")) name += "." + Name();
            t.Name = name;
            if (Accept("as") || IsName(0)) t.Alias = Name();
            return t;
        }

        /// <summary>
        /// Fills the object passed in, which lets callers supply a subclass such as
        /// orderColumnType; a.b sets Table a and Name b, while a single name leaves Table null.
        /// </summary>
        private columnReferenceType Column(columnReferenceType c) {
            c.Name = Name();
            if (Accept(".")) {
                c.Table = c.Name;
                c.Name = Name();
            }
            return c;
        }

        // ---- conditions, loosest first: OR, AND, NOT, predicates

        private searchType Or() {
            // Left-associative: a OR b OR c becomes union(union(a, b), c), each node holding
            // exactly two conditions, and AND binds tighter because each OR operand comes from
            // And.
            searchType c = And();
            while (Accept("or")) {
                unionSearchType u = new unionSearchType();
                u.Condition = new searchType[] { c, And() };
                c = u;
            }
            return c;
        }

        private searchType And() {
            // Same shape as Or, one level tighter: a AND b AND c becomes
            // intersection(intersection(a, b), c).
            searchType c = Not();
            while (Accept("and")) {
                intersectionSearchType i = new intersectionSearchType();
                i.Condition = new searchType[] { c, Not() };
                c = i;
            }
            return c;
        }

        private searchType Not() {
            // NOT applies to the next NOT or predicate only, so NOT a AND b is (NOT a) AND b, and
            // NOT NOT a nests two notSearchType nodes.
            if (!Accept("not")) return Predicate();
            notSearchType n = new notSearchType();
            n.Condition = Not();
            return n;
        }

        private searchType Predicate() {
            if (Is("(")) {
                // either a parenthesised condition or an expression such as (a + b) > 1
                int start = p++;
                try {
                    closedSearchType c = new closedSearchType();
                    c.Condition = Or();
                    Expect(")");
                    return c;
                } catch (Exception) {
                    p = start;
                }
            }
            // Is(s) checks the current token, so this needs region followed by (. Because region
            // is not reserved, this test must come before the general expression path, which would
            // read it as a function.
            if (IsName(0) && Is("(", 1) && Is("region")) {
                p += 2;
                regionSearchType r = new regionSearchType();
                // The region argument must be a single string literal.
                r.Region = Take(TokenType.String).Text;
                Expect(")");
                return r;
            }
            if (IsName(0) && Is("(", 1) && Is("xmatch")) {
                p += 2;
                xMatchType x = new xMatchType();
                List<xMatchTableAliasType> tabs = new List<xMatchTableAliasType>();
                do {
                    // A leading ! marks an alias to drop; entries are plain names without table
                    // prefixes.
                    xMatchTableAliasType t = Accept("!") ? (xMatchTableAliasType)new dropTableType() : new includeTableType();
                    t.Name = Name();
                    tabs.Add(t);
                } while (Accept(","));
                Expect(")");
                x.Table = tabs.ToArray();
                // XMATCH(...) must be followed by a comparison and a Number: XMATCH(a, b, !c) <
                // 3.5 gives Nature < and Sigma 3.5.
                x.Nature = Comparison();
                // XmlConvert parses the number in invariant format, whatever the current culture.
                x.Sigma = XmlConvert.ToDouble(Take(TokenType.Number).Text);
                return x;
            }
            scalarExpressionType a = Expr();
            // NOT after the left operand is allowed only before BETWEEN, LIKE or IN; any other
            // continuation after it throws below.
            bool not = Accept("not");
            if (Accept("between")) {
                betweenPredType b = new betweenPredType();
                b.Not = not;
                scalarExpressionType low = Expr();
                Expect("and");
                // Arg holds value, low and high in that order; the AND here is consumed by BETWEEN
                // and never reaches And().
                b.Arg = new scalarExpressionType[] { a, low, Expr() };
                return b;
            }
            if (Accept("like")) {
                likePredType l = new likePredType();
                l.Not = not;
                l.Arg = new scalarExpressionType[] { a, Expr() };
                return l;
            }
            if (Accept("in")) {
                inclusiveSearchType i = new inclusiveSearchType();
                i.Not = not;
                i.Arg = a;
                Expect("(");
                List<scalarExpressionType> set = new List<scalarExpressionType>();
                do set.Add(Expr()); while (Accept(","));
                Expect(")");
                i.Set = set.ToArray();
                return i;
            }
            if (not) throw Error();
            if (Accept("is")) {
                nullPredType n = new nullPredType();
                // IS NOT NULL sets Not from the keyword after IS, not from the NOT checked
                // earlier.
                n.Not = Accept("not");
                Expect("null");
                n.Arg = a;
                return n;
            }
            // Anything else must be a plain comparison, and Comparison throws at the current token
            // if none follows.
            comparisonPredType cp = new comparisonPredType();
            cp.Comparison = Comparison();
            cp.Arg = new scalarExpressionType[] { a, Expr() };
            return cp;
        }

        private string Comparison() {
            // Only Symbol tokens whose text is in the comparisons list qualify.
            if (Peek(0).Type != TokenType.Symbol || Array.IndexOf(comparisons, Peek(0).Text) < 0) throw Error();
            return tokens[p++].Text;
        }

        // ---- expressions: + -, then * / %, then unary signs, then atoms

        private scalarExpressionType Expr() {
            // Left-associative: a - b - c groups as (a - b) - c, and Term is parsed first so *, /
            // and % bind tighter than + and -.
            scalarExpressionType e = Term();
            while (Is("+") || Is("-"))
                e = Binary(e, tokens[p++].Text, Term());
            return e;
        }

        private scalarExpressionType Term() {
            scalarExpressionType e = Factor();
            while (Is("*") || Is("/") || Is("%"))
                e = Binary(e, tokens[p++].Text, Factor());
            return e;
        }

        private scalarExpressionType Binary(scalarExpressionType a, string op, scalarExpressionType b) {
            binaryExprType e = new binaryExprType();
            e.Oper = op;
            e.Arg = new scalarExpressionType[] { a, b };
            return e;
        }

        private scalarExpressionType Factor() {
            // Signs nest recursively, so - -a gives two unaryExprType nodes.
            if (Is("-") || Is("+")) {
                unaryExprType u = new unaryExprType();
                u.Oper = tokens[p++].Text;
                u.Arg = Factor();
                return u;
            }
            Token t = Peek(0);
            if (t.Type == TokenType.Number || t.Type == TokenType.String) {
                p++;
                if (t.Type == TokenType.String) {
                    stringType s = new stringType();
                    s.Value = t.Text;
                    return s;
                }
                numberType n = new numberType();
                // The number text is kept as written, not converted to a numeric value.
                n.Value = t.Text;
                return n;
            }
            if (Accept("(")) {
                closedExprType c = new closedExprType();
                c.Arg = Expr();
                Expect(")");
                return c;
            }
            // A name followed by ( is a function call: count(*) stores a single * column, and f()
            // leaves Arg null.
            if (IsName(0) && Is("(", 1)) {
                functionType f = new functionType();
                f.Name = Name();
                p++;
                if (Accept("*")) f.Arg = new scalarExpressionType[] { Col(null, "*") };
                else if (!Is(")")) {
                    List<scalarExpressionType> args = new List<scalarExpressionType>();
                    do args.Add(Expr()); while (Accept(","));
                    f.Arg = args.ToArray();
                }
                Expect(")");
                return f;
            }
            // Otherwise the token must be a column name, optionally table-qualified; a reserved
            // word here throws.
            return Column(new columnReferenceType());
        }

        private columnReferenceType Col(string table, string name) {
            columnReferenceType c = new columnReferenceType();
            c.Table = table;
            c.Name = name;
            return c;
        }

        // ---- token helpers

        private Token Peek(int k) { return tokens[Math.Min(p + k, tokens.Count - 1)]; }

        /// <summary>
        /// Name and Symbol text are matched case-insensitively, and String tokens never match, so
        /// the literal 'select' is not a keyword. Peek clamps to the last token, End, so looking
        /// past the end sees End instead of throwing.
        /// </summary>
        private bool Is(string s, int k) {
            Token t = Peek(k);
            return (t.Type == TokenType.Name || t.Type == TokenType.Symbol) && string.Compare(t.Text, s, StringComparison.OrdinalIgnoreCase) == 0;
        }

        private bool Is(string s) { return Is(s, 0); }

        /// <summary>
        /// True only for a Name token that is not a reserved word.
        /// </summary>
        private bool IsName(int k) {
            Token t = Peek(k);
            return t.Type == TokenType.Name && Array.IndexOf(reserved, t.Text.ToLower()) < 0;
        }

        /// <summary>
        /// Consumes the token only when it matches, leaving p unchanged otherwise.
        /// </summary>
        private bool Accept(string s) {
            if (!Is(s)) return false;
            p++;
            return true;
        }

        private void Expect(string s) {
            if (!Accept(s)) throw Error();
        }

        /// <summary>
        /// Checks the token type only, not the text.
        /// </summary>
        private Token Take(TokenType type) {
            if (Peek(0).Type != type) throw Error();
            return tokens[p++];
        }

        private string Name() {
            if (!IsName(0)) throw Error();
            return tokens[p++].Text;
        }

        /// <summary>
        /// Builds the exception without throwing it; callers write throw Error(). SELECT a FROM t x
        /// y reports Syntax error at 'y' (position 18).
        /// </summary>
        private Exception Error() {
            Token t = Peek(0);
            return new Exception("Syntax error at " + (t.Type == TokenType.End ? "end of query" : "'" + t.Text + "'") + " (position " + t.Pos + ")");
        }
    }
}
