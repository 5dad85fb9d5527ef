// Stand-in for SQL Server, part 2: the T-SQL side. Each batch is split into statements, the
// T-SQL this project writes is rewritten to SQLite (names, types, functions, TOP, `alias = expr`,
// string `+`, SELECT INTO, table variables, #temp tables, system procedures) and run on the
// catalog's SQLite file; results carry SQL Server column types taken from the declared types.
using System.Text;
using Microsoft.Data.Sqlite;
using SQLitePCL;

enum Kind { I8, I16, I32, I64, F64, Bit, Dt, Bin, Str, StrMax }

class Result
{
    public List<string> Names = new(), Decl = new();
    public List<Kind> Kinds = new();
    public List<object[]> Rows = new();
}

class SqlError : Exception
{
    public int Number;
    public SqlError(int n, string m) : base(m) { Number = n; }
}

enum T { Word, QId, Str, Num, Var, Op }

class Tok
{
    public T K; public string S; public List<Tok> Kids;
    public Tok(T k, string s, List<Tok> kids = null) { K = k; S = s; Kids = kids; }
    public bool Is(string w) => (K == T.Word || K == T.Op) && string.Equals(S, w, StringComparison.OrdinalIgnoreCase);
    public bool IsName => K == T.Word || K == T.QId;
    public override string ToString() => Kids != null ? "(" + string.Join(" ", Kids) + ")" :
        K switch { T.QId => "\"" + S.Replace("\"", "\"\"") + "\"", T.Str => "'" + S.Replace("'", "''") + "'", T.Var => S.ToLowerInvariant(), _ => S };
}

static class Lexer
{
    public static List<Tok> Lex(string s)
    {
        var r = new List<Tok>(); int i = 0, n = s.Length;
        while (i < n)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < n && s[i + 1] == '*')
            {
                int depth = 0;
                do
                {
                    if (i + 1 < n && s[i] == '/' && s[i + 1] == '*') { depth++; i += 2; }
                    else if (i + 1 < n && s[i] == '*' && s[i + 1] == '/') { depth--; i += 2; }
                    else i++;
                } while (depth > 0 && i < n);
                continue;
            }
            if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
            if (c == '\'' || c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : c; var sb = new StringBuilder(); i++;
                while (i < n)
                {
                    if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                r.Add(new Tok(c == '\'' ? T.Str : T.QId, sb.ToString())); continue;
            }
            int st = i;
            if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
                {
                    i += 2; while (i < n && Uri.IsHexDigit(s[i])) i++;
                    r.Add(new Tok(T.Num, "X'" + s.Substring(st + 2, i - st - 2) + "'")); continue;
                }
                while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < n && (s[i] == 'e' || s[i] == 'E')) { i++; if (i < n && (s[i] == '+' || s[i] == '-')) i++; while (i < n && char.IsDigit(s[i])) i++; }
                r.Add(new Tok(T.Num, s.Substring(st, i - st))); continue;
            }
            if (char.IsLetter(c) || c == '_' || c == '#' || c == '@')
            {
                i++; while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '@' || s[i] == '$')) i++;
                string w = s.Substring(st, i - st);
                r.Add(new Tok(c == '@' ? T.Var : c == '#' ? T.QId : T.Word, w)); continue;
            }
            string two = i + 1 < n ? s.Substring(i, 2) : "";
            if (two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" or "||") { r.Add(new Tok(T.Op, two)); i += 2; continue; }
            r.Add(new Tok(T.Op, c.ToString())); i++;
        }
        return r;
    }

    static readonly HashSet<string> Starters = new(StringComparer.OrdinalIgnoreCase)
    { "select", "insert", "update", "delete", "create", "drop", "alter", "exec", "execute", "set", "declare",
      "use", "begin", "commit", "rollback", "with", "if", "return", "go" };

    /// <summary>Splits a batch into statements (T-SQL needs no semicolons).</summary>
    public static List<List<Tok>> Split(List<Tok> t)
    {
        var res = new List<List<Tok>>(); var cur = new List<Tok>(); int depth = 0;
        var top = new List<Tok>();
        bool Has(string w) => top.Any(x => x.Is(w));
        for (int i = 0; i < t.Count; i++)
        {
            var x = t[i];
            if (x.S == "(" && x.K == T.Op) depth++;
            if (x.S == ")" && x.K == T.Op) depth--;
            if (depth == 0 && x.K == T.Op && x.S == ";") { if (cur.Count > 0) res.Add(cur); cur = new(); top.Clear(); continue; }
            if (depth == 0 && x.K == T.Word && Starters.Contains(x.S) && cur.Count > 0)
            {
                string first = cur[0].S.ToLowerInvariant(); var prev = cur[^1];
                bool cont = prev.Is("union") || prev.Is("all") || prev.Is("except") || prev.Is("intersect") || prev.Is("(") || (prev.Is("on") && (x.Is("delete") || x.Is("update")))
                    || (x.Is("select") && (first == "insert" || first == "with") && !Has("select") && !Has("values"))
                    || ((x.Is("insert") || x.Is("update") || x.Is("delete")) && first == "with" && top.Count(t => t.Kids == null && t.K == T.Word && Starters.Contains(t.S)) == 1)
                    || (x.Is("select") && first == "create" && Has("view"))
                    || ((x.Is("exec") || x.Is("execute")) && first == "insert" && !Has("select"))
                    || (x.Is("set") && first == "update" && !Has("set"))
                    || (first == "begin" && cur.Count == 1 && (x.Is("transaction")))
                    || (x.Is("set") && first == "set" && cur.Count == 1);
                if (!cont) { res.Add(cur); cur = new(); top.Clear(); }
            }
            cur.Add(x);
            if (depth == 0) top.Add(x);
        }
        if (cur.Count > 0) res.Add(cur);
        return res;
    }

    public static List<Tok> Tree(List<Tok> t)
    {
        int i = 0; return Group(t, ref i);
    }

    static List<Tok> Group(List<Tok> t, ref int i)
    {
        var r = new List<Tok>();
        while (i < t.Count)
        {
            var x = t[i++];
            if (x.K == T.Op && x.S == "(") r.Add(new Tok(T.Op, "()", Group(t, ref i)));
            else if (x.K == T.Op && x.S == ")") return r;
            else r.Add(x);
        }
        return r;
    }

    public static string Render(IEnumerable<Tok> t) => string.Join(" ", t);

    public static List<List<Tok>> SplitComma(List<Tok> xs)
    {
        var r = new List<List<Tok>> { new() };
        foreach (var x in xs) if (x.K == T.Op && x.S == ",") r.Add(new()); else r[^1].Add(x);
        return r;
    }
}

/// <summary>The catalogs (one SQLite file each) and the server-wide tables in master.</summary>
static class Engine
{
    public static string DataDir;
    public static readonly object Lock = new();

    public static string FileOf(string cat) => Path.Combine(DataDir, Safe(cat) + ".db");
    static string Safe(string cat) => new string(cat.ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) || c == '_' || c == '-' ? c : '_').ToArray());
    public static bool Exists(string cat) => File.Exists(FileOf(cat));

    public static void Create(string cat)
    {
        using var c = new SqliteConnection("Data Source=" + FileOf(cat));
        c.Open();
        using var cmd = c.CreateCommand();
        cmd.CommandText = "PRAGMA journal_mode=WAL; CREATE TABLE IF NOT EXISTS __users(login TEXT PRIMARY KEY);" +
            (cat.Equals("master", StringComparison.OrdinalIgnoreCase) ?
            "CREATE TABLE IF NOT EXISTS __linkedservers(source TEXT, name TEXT COLLATE NOCASE, product TEXT, provider TEXT, datasrc TEXT, cat TEXT);" +
            "CREATE TABLE IF NOT EXISTS __linkedlogins(source TEXT, server TEXT COLLATE NOCASE, useself TEXT, locallogin TEXT, rmtuser TEXT, rmtpassword TEXT);" : "");
        cmd.ExecuteNonQuery();
    }

    /// <summary>Runs every script whose first line is "-- catalog: NAME" into NAME if that
    /// catalog was not there before this start (file-name order; GO lines split batches).</summary>
    public static void RunScripts(string dir, HashSet<string> existing)
    {
        foreach (var f in Directory.GetFiles(dir, "*.sql").OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal))
        {
            var text = File.ReadAllText(f);
            var m = System.Text.RegularExpressions.Regex.Match(text, @"^\uFEFF?--\s*catalog:\s*(\S+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (!m.Success) continue;
            string cat = m.Groups[1].Value;
            if (existing.Contains(Path.GetFileName(FileOf(cat)))) { Console.WriteLine($"{Path.GetFileName(f)}: catalog {cat} exists, skipped"); continue; }
            var conn = new Conn { Login = "sa", ServerName = "script" };
            conn.Use(cat);
            foreach (var batch in System.Text.RegularExpressions.Regex.Split(text, @"^\s*GO\s*$", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                var w = new W(); conn.Batch(w, batch);
                var err = ErrorsIn(w.M.ToArray());
                if (err != null) Console.WriteLine($"{Path.GetFileName(f)}: ERROR {err}");
            }
            Console.WriteLine($"{Path.GetFileName(f)}: loaded into {cat}");
        }
    }

    static string ErrorsIn(byte[] tokens)
    {
        // The script runner only looks for the first ERROR token's text.
        for (int i = 0; i + 14 < tokens.Length; i++)
            if (tokens[i] == 0xAA)
            {
                int n = BitConverter.ToUInt16(tokens, i + 9);
                return Encoding.Unicode.GetString(tokens, i + 11, n * 2);
            }
        return null;
    }
}

/// <summary>Collects the reply tokens of one request.</summary>
class Out
{
    public W W; public bool Proc; int lastDone = -1; public bool NoCount;
    public Out(W w, bool proc) { W = w; Proc = proc; }
    void Done(int status, int cmd, long n) { lastDone = (int)W.M.Length; W.Done(Proc ? 0xFF : 0xFD, status | 1, cmd, n); }
    public void Rows(Result r)
    {
        W.ColMeta(r);
        foreach (var row in r.Rows) { W.B(0xD1); for (int i = 0; i < row.Length; i++) W.Value(r.Kinds[i], row[i]); }
        Done(0x10, 0xC1, r.Rows.Count);
    }
    public void Count(long n) => Done(NoCount ? 0 : 0x10, 0xC3, n);
    public void Info(string m) => W.Msg(0xAB, 0, 0, m);
    /// <summary>
    /// Every error goes out at severity 16, while SQL Server grades the severity by the kind of
    /// fault.
    /// </summary>
    public void Error(int number, string m) { W.Msg(0xAA, number, 16, m); lastDone = (int)W.M.Length; W.Done(Proc ? 0xFF : 0xFD, 3, 0, 0); }
    /// <summary>Clears MORE on the last DONE (or writes a final one).</summary>
    public void Finish()
    {
        if (Proc) return;
        if (lastDone < 0) W.Done(0xFD, 0, 0, 0);
        else W.M.GetBuffer()[lastDone + 1] &= 0xFE;
    }
}

/// <summary>A session's SQL state: current catalog (one SQLite connection with other catalogs
/// attached on demand), variables, table variables, SET options, prepared statements.</summary>
partial class Conn
{
    public string Login = "", ServerName = "", Catalog;
    SqliteConnection db;
    readonly HashSet<string> attached = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, object> vars = new(StringComparer.OrdinalIgnoreCase);
    readonly HashSet<string> tableVars = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<int, (string decl, string stmt)> prepared = new();
    bool nocount, fmtonly; volatile bool cancel;
    string bulkTable;

    public static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSTUB_TRACE") == "1";

    public void Interrupt() { cancel = true; if (db != null) raw.sqlite3_interrupt(db.Handle); }

    string loginCatalog;

    /// <summary>sp_reset_connection: temp tables go, options and catalog return to the login's.</summary>
    public void Reset()
    {
        nocount = fmtonly = false; prepared.Clear();
        if (!Catalog.Equals(loginCatalog, StringComparison.OrdinalIgnoreCase)) { Use(loginCatalog); return; }
        foreach (var t in Query("SELECT name FROM temp.sqlite_master WHERE type = 'table' AND name <> 'systypes'", false).Rows)
            Exec("DROP TABLE temp.\"" + ((string)t[0]).Replace("\"", "\"\"") + "\"", null);
    }

    public void Use(string cat)
    {
        loginCatalog ??= cat;
        lock (Engine.Lock)
        {
            if (!Engine.Exists("master")) Engine.Create("master");
            if (!Engine.Exists(cat)) Engine.Create(cat);
        }
        db?.Dispose(); attached.Clear(); tableVars.Clear();
        db = new SqliteConnection("Data Source=" + Engine.FileOf(cat) + ";Default Timeout=30;Pooling=False");
        db.Open();
        raw.sqlite3_busy_timeout(db.Handle, 30000);   // several sessions write to one catalog
        Catalog = cat;
        Functions.Register(db);
        Exec("PRAGMA journal_mode=WAL", null);
        Exec("INSERT OR IGNORE INTO main.__users VALUES(@l)", new() { ["@l"] = Login });
        Exec("CREATE TEMP VIEW sysobjects AS SELECT rowid AS id, name COLLATE NOCASE AS name, CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS xtype " +
             "FROM main.sqlite_master WHERE type IN ('table','view') AND name NOT LIKE 'sqlite%' AND name NOT LIKE '\\_\\_%' ESCAPE '\\'", null);
        Exec("CREATE TEMP VIEW syscolumns AS SELECT m.rowid AS id, p.name AS name, p.cid + 1 AS colid, xtype(p.type) AS xtype " +
             "FROM main.sqlite_master m, pragma_table_info(m.name) p WHERE m.type IN ('table','view')", null);
        Exec("CREATE TEMP TABLE systypes(name TEXT, xtype int)", null);
        foreach (var (name, x) in Functions.Types)
            Exec("INSERT INTO temp.systypes VALUES(@n, @x)", new() { ["@n"] = name, ["@x"] = (long)x });
    }

    string Attach(string cat)
    {
        if (cat.Equals(Catalog, StringComparison.OrdinalIgnoreCase)) return null;
        if (attached.Add(cat))
        {
            // Naming an absent catalog in a multi-part name creates its file on the spot, while
            // SQL Server fails with a database-does-not-exist error.
            lock (Engine.Lock) if (!Engine.Exists(cat)) Engine.Create(cat);
            Exec("ATTACH DATABASE @f AS \"" + cat.Replace("\"", "\"\"") + "\"", new() { ["@f"] = Engine.FileOf(cat) });
        }
        return cat;
    }

    // ---------------------------------------------------------------- requests

    public void Batch(W w, string text)
    {
        var o = new Out(w, false); cancel = false;
        if (Trace) Console.WriteLine($"[{Catalog}] batch: {text}");
        try { vars.Clear(); RunText(text, o); }
        catch (Exception e) { o.Error((e as SqlError)?.Number ?? 50000, e.Message); }
        finally { DropTableVars(); }
        o.Finish();
    }

    void RunText(string text, Out o)
    {
        foreach (var s in Lexer.Split(Lexer.Lex(text)))
        {
            if (cancel) throw new SqlError(0, "Operation cancelled by user.");
            o.NoCount = nocount;
            Statement(s, o);
        }
    }

    void DropTableVars()
    {
        foreach (var t in tableVars) try { Exec("DROP TABLE IF EXISTS temp.\"" + t + "\"", null); } catch { }
        tableVars.Clear();
    }

    /// <summary>RPC: sp_executesql (10), sp_prepexec (13), sp_execute (12) and sp_unprepare (15).</summary>
    public void Rpc(W w, R r)
    {
        // An RPC that names its procedure by string always ends in error 2812, and of the numbered
        // system procedures only 10, 12, 13 and 15 run; SQL Server runs stored procedures called
        // by name and more system procedures.
        int nameLen = r.U16(); int procId = 0; string procName = null;
        if (nameLen == 0xFFFF) procId = r.U16(); else procName = r.Uni(nameLen);
        r.U16();
        var ps = new List<(string name, object value)>();
        while (r.More && r.D[r.P] != 0x80 && r.D[r.P] != 0xFF)
        {
            string name = r.BVar(); r.B(); var ti = r.TypeInfo();
            ps.Add((name, r.Value(ti)));
        }
        var o = new Out(w, true); cancel = false; int handle = -1; vars.Clear();
        if (Trace) Console.WriteLine($"[{Catalog}] rpc {procId}{procName}: " + string.Join(", ", ps.Select(p => p.name + "=" + p.value)));
        try
        {
            string stmt = null;
            if (procId == 10) { stmt = (string)ps[0].value; Bind(ps.Skip(2), ps.Count > 1 ? (string)ps[1].value : ""); }
            else if (procId == 13)
            {
                lock (prepared) { handle = prepared.Count + 1; prepared[handle] = ((string)ps[1].value, (string)ps[2].value); }
                stmt = (string)ps[2].value; Bind(ps.Skip(3), (string)ps[1].value);
            }
            else if (procId == 12)
            {
                var p = prepared[Convert.ToInt32(ps[0].value)]; stmt = p.stmt; Bind(ps.Skip(1), p.decl);
            }
            else if (procId == 15) { }
            else throw new SqlError(2812, $"Could not find stored procedure '{procName ?? procId.ToString()}'.");
            if (stmt != null) RunText(stmt, o);
            w.B(0x79); w.U32(0);
            if (handle > 0) { w.B(0xAC); w.U16(0); w.BVar(ps[0].name); w.B(1); w.U32(0); w.U16(1); w.B(0x26); w.B(4); w.B(4); w.U32(handle); }
            w.Done(0xFE, 0, 0xE0, 0);
        }
        catch (Exception e) { o.Error((e as SqlError)?.Number ?? 50000, e.Message); w.Done(0xFE, 2, 0xE0, 0); }
        finally { DropTableVars(); }
    }

    /// <summary>Binds RPC values by name, or by position in the declaration list.</summary>
    void Bind(IEnumerable<(string name, object value)> ps, string decl)
    {
        var names = System.Text.RegularExpressions.Regex.Matches(decl ?? "", @"@\w+").Select(m => m.Value).ToList();
        int i = 0;
        foreach (var (name, value) in ps) { vars[name != "" ? name : names[i]] = Functions.Sqlite(value); i++; }
    }

    // ---------------------------------------------------------------- statements

    void Statement(List<Tok> s, Out o)
    {
        string first = s[0].K == T.Word ? s[0].S.ToLowerInvariant() : "";
        switch (first)
        {
            case "set": SetStmt(s); return;
            case "declare": Declare(s); return;
            case "exec": case "execute": ExecStmt(s, 1, o); return;
            // USE creates a missing catalog, where SQL Server fails with error 911.
            case "use": Use(s[1].S); return;
            // GO is taken as an empty statement; SQL Server itself does not know GO, which client
            // tools use to split batches, and answers it with a syntax error.
            case "go": return;
            case "insert":
                if (s.Count > 1 && s[1].Is("bulk")) { InsertBulk(s); return; }
                break;
            case "begin": case "commit": case "rollback":
                if (s.Count == 1 && first == "begin") return;
                // BEGIN TRANSACTION maps to SQLite's BEGIN, which does not nest: a second one
                // fails with SQLite's error, where SQL Server only raises @@TRANCOUNT.
                Run(first == "begin" ? "BEGIN" : first.ToUpperInvariant(), o); return;
            case "create":
                if (s[1].Is("database")) { CreateDatabase(s[2].S); return; }
                if (s[1].Is("table")) { CreateTable(s.Skip(2).ToList(), false); return; }
                s = s.Where(x => !x.Is("clustered") && !x.Is("nonclustered")).ToList(); break;
            case "drop":
                if (s[1].Is("table") && !s[2].Is("if")) DropCheck(s.Skip(2).ToList()); break;
            case "select":
                int into = IndexAtTop(s, "into");
                if (into > 0) { SelectInto(s, into, o); return; }
                if (s.Count > 2 && s[1].K == T.Var && s[2].S == "=") { SelectAssign(s); return; }
                break;
            default:
                if (first.StartsWith("sp_") || first.StartsWith("xp_")) { ExecStmt(s, 0, o); return; }
                break;
        }
        Run(Rewrite(s), o);
    }

    static int IndexAtTop(List<Tok> s, string word)
    {
        int d = 0;
        for (int i = 0; i < s.Count; i++)
        {
            if (s[i].K == T.Op && s[i].S == "(") d++;
            else if (s[i].K == T.Op && s[i].S == ")") d--;
            else if (d == 0 && s[i].Is(word)) return i;
        }
        return -1;
    }

    void SetStmt(List<Tok> s)
    {
        if (s.Count > 2 && s[1].K == T.Var && s[2].S == "=") { vars[s[1].S] = Scalar(s.Skip(3).ToList()); return; }
        bool on = s[^1].Is("on");
        if (s[1].Is("nocount")) nocount = on;
        else if (s[1].Is("fmtonly")) fmtonly = on;
        // Other SET options (TRANSACTION ISOLATION LEVEL, ANSI_*, ...) do not change SQLite's behaviour.
    }

    void Declare(List<Tok> s)
    {
        if (s.Count > 2 && s[2].Is("table"))
        {
            string name = s[1].S;
            Exec("DROP TABLE IF EXISTS temp.\"" + name + "\"", null);
            tableVars.Add(name);
            CreateTable(new List<Tok> { new Tok(T.QId, name) }.Concat(s.Skip(3)).ToList(), true);
            return;
        }
        foreach (var d in Lexer.SplitComma(Lexer.Tree(s.Skip(1).ToList())))
        {
            int eq = d.FindIndex(x => x.S == "=");
            vars[d[0].S] = eq > 0 ? Scalar(Flatten(d.Skip(eq + 1))) : null;
        }
    }

    static List<Tok> Flatten(IEnumerable<Tok> xs)
    {
        var r = new List<Tok>();
        foreach (var x in xs)
            if (x.Kids == null) r.Add(x);
            else { r.Add(new Tok(T.Op, "(")); r.AddRange(Flatten(x.Kids)); r.Add(new Tok(T.Op, ")")); }
        return r;
    }

    object Scalar(List<Tok> expr)
    {
        var r = Query("SELECT " + Rewrite(expr), false);
        return r.Rows.Count > 0 ? r.Rows[0][0] : null;
    }

    void SelectAssign(List<Tok> s)
    {
        int from = IndexAtTop(s, "from"); if (from < 0) from = s.Count;
        var items = Lexer.SplitComma(Lexer.Tree(s.Skip(1).Take(from - 1).ToList()));
        var sql = new List<Tok> { new Tok(T.Word, "select") };
        foreach (var it in items) { if (sql.Count > 1) sql.Add(new Tok(T.Op, ",")); sql.AddRange(Flatten(it.Skip(2))); }
        sql.AddRange(s.Skip(from));
        var r = Query(Rewrite(sql), false);
        if (r.Rows.Count > 0) for (int i = 0; i < items.Count; i++) vars[items[i][0].S] = r.Rows[^1][i];
    }

    void SelectInto(List<Tok> s, int into, Out o)
    {
        int from = IndexAtTop(s, "from"); int end = from > into ? from : s.Count;
        var target = s.Skip(into + 1).Take(end - into - 1).ToList();
        var sel = s.Take(into).Concat(s.Skip(end)).ToList();
        var r = Query(Rewrite(sel), false);
        var cols = new List<Tok>();
        for (int i = 0; i < r.Names.Count; i++)
        {
            if (i > 0) cols.Add(new Tok(T.Op, ","));
            cols.Add(new Tok(T.QId, r.Names[i] == "" ? "col" + (i + 1) : r.Names[i]));
            cols.AddRange(Lexer.Lex(string.IsNullOrEmpty(r.Decl[i]) ? Functions.DeclOf(r.Kinds[i]) : r.Decl[i]));
        }
        var def = target.Concat(new[] { new Tok(T.Op, "(") }).Concat(cols).Concat(new[] { new Tok(T.Op, ")") }).ToList();
        CreateTable(def, target.Count == 1 && target[0].S.StartsWith("#"));
        string name = Rewrite(target);
        using (var tx = db.BeginTransaction())
        {
            string ins = "INSERT INTO " + name + " VALUES(" + string.Join(",", r.Names.Select((_, i) => "@p" + i)) + ")";
            foreach (var row in r.Rows) Exec(ins, row.Select((v, i) => (k: "@p" + i, v: Functions.Sqlite(v))).ToDictionary(x => x.k, x => x.v));
            tx.Commit();
        }
        o.Count(r.Rows.Count);
    }

    void DropCheck(List<Tok> name)
    {
        var flat = Rewrite(name);
        var r = Query("SELECT count(*) FROM " + (flat.Contains('.') ? flat.Substring(0, flat.LastIndexOf('.')) + ".sqlite_master" : "sqlite_master") +
            " WHERE type='table' AND name = @n COLLATE NOCASE" + (flat.Contains('.') ? "" : " UNION ALL SELECT count(*) FROM temp.sqlite_master WHERE name = @n COLLATE NOCASE"),
            false, new() { ["@n"] = name[^1].S });
        if (r.Rows.Sum(x => Convert.ToInt64(x[0])) == 0)
            throw new SqlError(3701, $"Cannot drop the table '{string.Join(".", name.Where(x => x.IsName).Select(x => x.S))}', because it does not exist or you do not have permission.");
    }

    void CreateDatabase(string name)
    {
        lock (Engine.Lock)
        {
            if (Engine.Exists(name)) throw new SqlError(1801, $"Database '{name}' already exists. Choose a different database name.");
            Engine.Create(name);
        }
    }

    /// <summary>CREATE TABLE name (...): T-SQL types kept as declared types (MAX → -1), text
    /// columns COLLATE NOCASE (SQL Server's default collation ignores case), IDENTITY columns
    /// filled from the rowid by a trigger, CLUSTERED and ON [PRIMARY] dropped.</summary>
    void CreateTable(List<Tok> s, bool temp)
    {
        var tree = Lexer.Tree(s);
        int g = tree.FindIndex(x => x.Kids != null);
        var nameToks = tree.Take(g).ToList();
        bool isTemp = temp || (nameToks.Count == 1 && nameToks[0].S.StartsWith("#"));
        string name = Rewrite(nameToks);
        var defs = new List<string>(); string identity = null;
        foreach (var d0 in Lexer.SplitComma(tree[g].Kids))
        {
            var d = d0.Where(x => !x.Is("clustered") && !x.Is("nonclustered")).ToList();
            if (d.Count == 0) continue;
            bool constraint = d[0].Is("constraint") || d[0].Is("primary") || d[0].Is("unique") || d[0].Is("foreign") || d[0].Is("check");
            if (!constraint)
            {
                int id = d.FindIndex(x => x.Is("identity"));
                if (id > 0)
                {
                    identity = d[0].S;
                    d.RemoveRange(id, id + 1 < d.Count && d[id + 1].Kids != null ? 2 : 1);
                    int nn = d.FindIndex(x => x.Is("not")); if (nn > 0 && nn + 1 < d.Count && d[nn + 1].Is("null")) d.RemoveRange(nn, 2);
                }
                if (d.Count > 1 && Functions.IsText(d[1].S) && !d.Any(x => x.Is("collate")))
                    d.Insert(d.Count > 2 && d[2].Kids != null ? 3 : 2, new Tok(T.Word, "COLLATE NOCASE"));
                if (d.Count > 1 && d[1].K == T.QId) d[1] = new Tok(T.Word, d[1].S);
            }
            Level(d);
            defs.Add(Lexer.Render(d));
        }
        Exec("CREATE " + (isTemp ? "TEMP " : "") + "TABLE " + name + " (" + string.Join(", ", defs) + ")", null);
        if (identity != null)
        {
            string bare = "\"" + nameToks[^1].S.Replace("\"", "\"\"") + "\"", col = "\"" + identity + "\"";
            string schema = name.Contains("\".\"") ? name.Substring(0, name.IndexOf("\".\"") + 1) + "." : "";
            string trig = schema + "\"__identity_" + nameToks[^1].S.Replace("\"", "") + "\"";
            Exec($"CREATE {(isTemp ? "TEMP " : "")}TRIGGER {trig} AFTER INSERT ON {bare} WHEN new.{col} IS NULL " +
                 $"BEGIN UPDATE {bare} SET {col} = new.rowid WHERE rowid = new.rowid; END", null);
        }
    }

    void ExecStmt(List<Tok> s, int at, Out o)
    {
        if (s.Count > at + 1 && s[at].K == T.Var && s[at + 1].S == "=") at += 2;
        var nameParts = new List<string>();
        while (at < s.Count && (s[at].IsName || s[at].S == "."))
        {
            if (s[at].IsName) nameParts.Add(s[at].S);
            at++;
            if (nameParts.Count > 0 && (at >= s.Count || s[at].S != ".") && !(at < s.Count && s[at - 1].S == ".")) break;
        }
        var args = new List<(string name, object value)>();
        foreach (var a in Lexer.SplitComma(s.Skip(at).ToList()))
        {
            if (a.Count == 0) continue;
            string name = "";
            var e = a;
            if (a.Count > 2 && a[0].K == T.Var && a[1].S == "=") { name = a[0].S; e = a.Skip(2).ToList(); }
            object v = e.Count == 1 && e[0].K == T.Str ? e[0].S : e.Count == 1 && e[0].Is("null") ? null :
                       e.Count == 1 && e[0].K == T.Var ? (vars.TryGetValue(e[0].S, out var vv) ? vv : null) :
                       e.Count == 1 && e[0].K == T.Word ? e[0].S : Scalar(e);
            args.Add((name, v));
        }
        Proc(nameParts.Last(), args, o);
    }

    // ---------------------------------------------------------------- running SQLite

    public void Run(string sql, Out o)
    {
        var r = Query(sql, true);
        if (r.Names.Count > 0) o.Rows(r);
        else if (r.Decl.Count == 1 && r.Decl[0] == "count") o.Count((long)r.Rows[0][0]);
    }

    /// <summary>Runs one SQLite statement. A statement with columns gives its rows (none under
    /// FMTONLY); INSERT/UPDATE/DELETE give Decl = ["count"] and one row holding the count.</summary>
    Result Query(string sql, bool honourFmtOnly, Dictionary<string, object> extra = null)
    {
        var h = db.Handle; var res = new Result();
        if (raw.sqlite3_prepare_v2(h, sql, out sqlite3_stmt st) != raw.SQLITE_OK) throw Errors.Map(raw.sqlite3_errmsg(h).utf8_to_string(), sql);
        try
        {
            for (int i = 1; i <= raw.sqlite3_bind_parameter_count(st); i++)
            {
                string n = raw.sqlite3_bind_parameter_name(st, i).utf8_to_string();
                object v;
                if (extra != null && extra.TryGetValue(n, out v)) { }
                else if (!vars.TryGetValue(n, out v)) throw new SqlError(137, $"Must declare the scalar variable \"{n}\".");
                Functions.BindValue(st, i, v);
            }
            int nc = raw.sqlite3_column_count(st);
            for (int i = 0; i < nc; i++)
            {
                string name = raw.sqlite3_column_name(st, i).utf8_to_string() ?? "", decl = raw.sqlite3_column_decltype(st, i).utf8_to_string();
                // An expression without an alias has no name in SQL Server.
                res.Names.Add(decl == null && !System.Text.RegularExpressions.Regex.IsMatch(name, @"^[A-Za-z_#@][\w@#$]*$") ? "" : name);
                res.Decl.Add(decl);
            }
            bool readOnly = raw.sqlite3_stmt_readonly(st) != 0;
            if (honourFmtOnly && fmtonly) { if (nc > 0) Functions.Kinds(res); return res; }
            while (true)
            {
                int rc = raw.sqlite3_step(st);
                if (rc == raw.SQLITE_DONE) break;
                if (rc != raw.SQLITE_ROW)
                {
                    if (rc == raw.SQLITE_INTERRUPT || cancel) throw new SqlError(0, "Operation cancelled by user.");
                    throw Errors.Map(raw.sqlite3_errmsg(h).utf8_to_string(), sql, this);
                }
                if (nc == 0) continue;
                var row = new object[nc];
                for (int i = 0; i < nc; i++)
                    row[i] = raw.sqlite3_column_type(st, i) switch
                    {
                        raw.SQLITE_INTEGER => raw.sqlite3_column_int64(st, i),
                        raw.SQLITE_FLOAT => raw.sqlite3_column_double(st, i),
                        raw.SQLITE_TEXT => raw.sqlite3_column_text(st, i).utf8_to_string(),
                        raw.SQLITE_BLOB => raw.sqlite3_column_blob(st, i).ToArray(),
                        _ => null
                    };
                res.Rows.Add(row);
            }
            if (nc > 0) Functions.Kinds(res);
            else if (!readOnly && System.Text.RegularExpressions.Regex.IsMatch(sql, @"^\s*(INSERT|UPDATE|DELETE|WITH)\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            { res.Decl.Add("count"); res.Rows.Add(new object[] { (long)raw.sqlite3_changes(h) }); }
            return res;
        }
        finally { raw.sqlite3_finalize(st); }
    }

    void Exec(string sql, Dictionary<string, object> ps) => Query(sql, false, ps ?? new());

    public void Tran(string sql) => Exec(sql, null);
}
