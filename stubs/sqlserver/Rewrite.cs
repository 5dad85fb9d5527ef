// Stand-in for SQL Server, part 3: T-SQL → SQLite rewriting of one statement's tokens.
partial class Conn
{
    static readonly HashSet<string> Terminators = new(StringComparer.OrdinalIgnoreCase)
    { "select", "from", "where", "and", "or", "not", "as", "on", "when", "then", "else", "end", "like", "in", "is", "between",
      "group", "order", "by", "having", "union", "except", "intersect", "all", "into", "values", "set", "join", "inner", "left",
      "right", "outer", "cross", "full", "asc", "desc", "limit", "escape", "exists", "distinct", "top", "collate", "insert",
      "update", "delete", "create", "table", "exec", "declare", "with", "primary", "key", "references", "default" };

    static readonly HashSet<string> ListEnd = new(StringComparer.OrdinalIgnoreCase)
    { "from", "into", "where", "group", "order", "having", "union", "except", "intersect", "limit", "option", "for" };

    public string Rewrite(List<Tok> s)
    {
        var t = Lexer.Tree(Names(s));
        Level(t);
        return Lexer.Render(t);
    }

    /// <summary>Multi-part names: [host].[cat].[schema].obj and cat.schema.obj name catalog cat
    /// (ATTACHed; the host and schema are ignored), dbo.obj is obj, table variables are temp tables.</summary>
    List<Tok> Names(List<Tok> t)
    {
        var r = new List<Tok>();
        for (int i = 0; i < t.Count; i++)
        {
            var x = t[i];
            if (x.K == T.Var && tableVars.Contains(x.S)) { r.Add(new Tok(T.QId, x.S)); continue; }
            if (!x.IsName || i + 1 >= t.Count || t[i + 1].S != "." || t[i + 1].K != T.Op) { r.Add(x); continue; }
            var parts = new List<string> { x.S }; int j = i + 1;
            while (j < t.Count && t[j].K == T.Op && t[j].S == ".")
            {
                if (j + 1 < t.Count && t[j + 1].IsName) { parts.Add(t[j + 1].S); j += 2; }
                else if (j + 1 < t.Count && t[j + 1].S == ".") { parts.Add(""); j++; }
                else break;
            }
            bool func = j < t.Count && t[j].S == "(";
            int c = parts.Count;
            if (c == 1) r.Add(x);
            else if (c == 2 && parts[0].Equals("dbo", StringComparison.OrdinalIgnoreCase)) r.Add(new Tok(func ? T.Word : T.QId, parts[1]));
            else if (c == 2) { r.Add(x); r.Add(t[i + 1]); r.Add(t[i + 2]); }
            else if (c == 3 && parts[0].Equals("dbo", StringComparison.OrdinalIgnoreCase)) { r.Add(new Tok(T.QId, parts[1])); r.Add(new Tok(T.Op, ".")); r.Add(new Tok(T.QId, parts[2])); }
            else
            {
                string cat = c == 3 ? parts[0] : parts[1], obj = c == 3 ? parts[2] : parts[3];
                string schema = func || cat == "" ? null : Attach(cat);
                if (func) r.Add(new Tok(T.Word, obj));
                else { if (schema != null) { r.Add(new Tok(T.QId, schema)); r.Add(new Tok(T.Op, ".")); } r.Add(new Tok(T.QId, obj)); }
                for (int k = 4; k < c; k++) { r.Add(new Tok(T.Op, ".")); r.Add(new Tok(T.QId, parts[k])); }
            }
            i = j - 1;
        }
        return r;
    }

    /// <summary>One parenthesis level (groups first): functions, TOP, `alias = expr`, string `+`.</summary>
    void Level(List<Tok> xs)
    {
        foreach (var x in xs) if (x.Kids != null) Level(x.Kids);
        for (int i = 0; i < xs.Count; i++)
        {
            var x = xs[i];
            var g = i + 1 < xs.Count ? xs[i + 1].Kids : null;
            if (x.K == T.Var && x.S.StartsWith("@@"))
            {
                string v = x.S.ToLowerInvariant();
                // @@ROWCOUNT becomes SQLite's changes(), which counts only rows changed by the
                // last INSERT, UPDATE or DELETE, whereas SQL Server's @@ROWCOUNT also counts the
                // rows a SELECT returned. @@TRANCOUNT is only ever 1 or 0 here, where SQL Server
                // counts nested BEGIN TRANSACTION levels. Any other @@ name fails with error 137,
                // though SQL Server defines many such functions.
                xs[i] = v switch
                {
                    "@@rowcount" => new Tok(T.Word, "changes()"),
                    "@@trancount" => new Tok(T.Num, SQLitePCL.raw.sqlite3_get_autocommit(db.Handle) == 0 ? "1" : "0"),
                    _ => throw new SqlError(137, $"Must declare the scalar variable \"{x.S}\"."),
                };
                continue;
            }
            if (x.K != T.Word) continue;
            string w = x.S.ToLowerInvariant();
            if (g != null)
            {
                switch (w)
                {
                    case "convert":
                        if (g.Count > 0) g[0] = new Tok(T.Str, g[0].S.ToLowerInvariant());
                        if (g.Count > 1 && g[1].Kids != null) g.RemoveAt(1);
                        xs[i] = new Tok(T.Word, "tconvert"); break;
                    case "datediff": case "datepart":
                        if (g.Count > 0 && g[0].K == T.Word) g[0] = new Tok(T.Str, g[0].S.ToLowerInvariant());
                        if (w == "datepart" && g.Count > 2)
                        {
                            // datepart(u, a - b) of two datetimes: SQL Server subtracts to a datetime.
                            int minus = g.FindLastIndex(y => y.K == T.Op && y.S == "-");
                            if (minus > 2)
                            {
                                var a = g.Skip(2).Take(minus - 2).ToList(); var b = g.Skip(minus + 1).ToList();
                                g.RemoveRange(2, g.Count - 2);
                                g.Add(new Tok(T.Word, "tdtsub")); g.Add(new Tok(T.Op, "()", a.Append(new Tok(T.Op, ",")).Concat(b).ToList()));
                            }
                        }
                        break;
                    case "cast":   // SQLite's CAST to a date type would keep only the number in front
                        int asAt = g.FindLastIndex(y => y.Is("as"));
                        if (asAt > 0 && asAt + 1 < g.Count && Functions.KindOfDecl(g[asAt + 1].S) == Kind.Dt)
                        {
                            var type = new Tok(T.Str, g[asAt + 1].S.ToLowerInvariant());
                            g.RemoveRange(asAt, g.Count - asAt); g.Insert(0, type); g.Insert(1, new Tok(T.Op, ","));
                            xs[i] = new Tok(T.Word, "tconvert");
                        }
                        break;
                    case "scope_identity": xs[i] = new Tok(T.Word, "last_insert_rowid"); break;
                    case "varchar": case "nvarchar": case "varbinary": case "char": case "nchar": case "binary":
                        if (g.Count == 1 && g[0].Is("max")) g[0] = new Tok(T.Num, "-1"); break;
                }
            }
        }
        Selects(xs);
        Plus(xs);
    }

    static void Selects(List<Tok> xs)
    {
        for (int i = 0; i < xs.Count; i++)
        {
            if (!xs[i].Is("select")) continue;
            int e = i + 1;
            while (e < xs.Count && !xs[e].Is("union") && !xs[e].Is("except") && !xs[e].Is("intersect")) e++;
            int k = i + 1;
            if (k < xs.Count && (xs[k].Is("distinct") || xs[k].Is("all"))) k++;
            if (k + 1 < xs.Count && xs[k].Is("top"))
            {
                var n = xs[k + 1];
                xs.RemoveRange(k, 2); e -= 2;
                xs.Insert(e, new Tok(T.Word, "limit")); xs.Insert(e + 1, n);
            }
            int l = k;
            while (l < xs.Count && !ListEnd.Contains(xs[l].K == T.Word ? xs[l].S : "")) l++;
            var items = Lexer.SplitComma(xs.GetRange(k, l - k));
            if (!items.Any(it => it.Count > 2 && (it[0].K is T.Word or T.QId or T.Str) && it[1].K == T.Op && it[1].S == "=")) continue;
            var list = new List<Tok>();
            foreach (var it in items)
            {
                if (list.Count > 0) list.Add(new Tok(T.Op, ","));
                if (it.Count > 2 && (it[0].K is T.Word or T.QId or T.Str) && it[1].K == T.Op && it[1].S == "=")
                { list.AddRange(it.Skip(2)); list.Add(new Tok(T.Word, "as")); list.Add(new Tok(T.QId, it[0].S)); }
                else list.AddRange(it);
            }
            xs.RemoveRange(k, l - k); xs.InsertRange(k, list);
        }
    }

    static bool OperandEnd(Tok t) => t.Kids != null || t.K is T.QId or T.Str or T.Num or T.Var ||
        (t.K == T.Word && (!Terminators.Contains(t.S) || t.Is("end")));

    /// <summary>a + b chains become tplus(a, b): strings concatenate, numbers add (as in SQL Server).</summary>
    static void Plus(List<Tok> xs)
    {
        int i = 0;
        while (i < xs.Count)
        {
            var operands = new List<List<Tok>>(); var ops = new List<string>(); int p = i;
            while (true)
            {
                int s = p; p = Operand(xs, p);
                if (p == s) break;
                operands.Add(xs.GetRange(s, p - s));
                if (p < xs.Count && xs[p].K == T.Op && (xs[p].S == "+" || xs[p].S == "-") && p + 1 < xs.Count) { ops.Add(xs[p].S); p++; continue; }
                break;
            }
            if (ops.Contains("+") && operands.Count == ops.Count + 1)
            {
                var acc = operands[0];
                for (int k = 0; k < ops.Count; k++)
                    acc = ops[k] == "+"
                        ? new List<Tok> { new Tok(T.Word, "tplus"), new Tok(T.Op, "()", acc.Append(new Tok(T.Op, ",")).Concat(operands[k + 1]).ToList()) }
                        : new List<Tok> { new Tok(T.Op, "()", acc), new Tok(T.Op, "-"), new Tok(T.Op, "()", operands[k + 1]) };
                xs.RemoveRange(i, p - i); xs.InsertRange(i, acc); i += acc.Count;
            }
            else i = Math.Max(p, i + 1);
        }
    }

    static int Operand(List<Tok> xs, int p)
    {
        int s = p;
        while (p < xs.Count)
        {
            var x = xs[p];
            if (x.Kids == null && x.K == T.Op)
            {
                if (x.S is "," or ";" or "=" or "<" or ">" or "<=" or ">=" or "<>" or "!=" or "!<" or "!>") break;
                if ((x.S == "+" || x.S == "-") && p > s && OperandEnd(xs[p - 1])) break;
            }
            if (x.K == T.Word && x.Is("case"))
            {
                int d = 0;
                for (; p < xs.Count; p++) { if (xs[p].Is("case")) d++; else if (xs[p].Is("end") && --d == 0) break; }
                p++; continue;
            }
            if (x.K == T.Word && Terminators.Contains(x.S)) break;
            p++;
        }
        return p;
    }
}
