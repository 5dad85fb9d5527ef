// Stand-in for SQL Server, part 5: the system procedures the project calls and SqlBulkCopy's
// INSERT BULK. Linked servers and their logins are kept per server name (as the client named
// the server at login) in master's tables.
using Microsoft.Data.Sqlite;

partial class Conn
{
    static Result Make(string[] names, Kind[] kinds, IEnumerable<object[]> rows)
    {
        var r = new Result(); r.Names.AddRange(names); r.Kinds.AddRange(kinds); r.Rows.AddRange(rows);
        return r;
    }

    static object Arg(List<(string name, object value)> a, int i, string name)
    {
        foreach (var x in a) if (x.name.Equals(name, StringComparison.OrdinalIgnoreCase)) return x.value;
        return i < a.Count && a[i].name == "" ? a[i].value : null;
    }

    List<object[]> Master(string sql, params object[] ps)
    {
        using var m = new SqliteConnection("Data Source=" + Engine.FileOf("master") + ";Default Timeout=30;Pooling=False");
        m.Open();
        using var cmd = m.CreateCommand(); cmd.CommandText = sql;
        for (int i = 0; i < ps.Length; i++) cmd.Parameters.AddWithValue("@p" + i, ps[i] ?? DBNull.Value);
        using var rd = cmd.ExecuteReader(); var rows = new List<object[]>();
        while (rd.Read()) { var row = new object[rd.FieldCount]; rd.GetValues(row); rows.Add(row.Select(v => v is DBNull ? null : v).ToArray()); }
        return rows;
    }

    /// <summary>(schema for pragma table functions, table name) of a name as the caller wrote it.</summary>
    (string schema, string table) TableOf(string name)
    {
        var toks = Names(Lexer.Lex(name));
        string table = toks[^1].S, schema = toks.Count > 2 && toks[0].K == T.QId ? toks[0].S : table.StartsWith("#") ? "temp" : "main";
        var n = Query("SELECT count(*) FROM pragma_table_info(@t, @s)", false, new() { ["@t"] = table, ["@s"] = schema });
        if ((long)n.Rows[0][0] == 0) throw new SqlError(15009, $"The object '{name}' does not exist in database '{Catalog}' or is invalid for this operation.");
        return (schema, table);
    }

    public List<string> PkColumns(string table) =>
        Query("SELECT name FROM pragma_table_info(@t) WHERE pk > 0 ORDER BY pk", false, new() { ["@t"] = table }).Rows.Select(r => (string)r[0]).ToList();

    void Proc(string name, List<(string name, object value)> a, Out o)
    {
        string src = ServerName;
        switch (name.ToLowerInvariant())
        {
            case "sp_helpindex":
            {
                string tn = Convert.ToString(Arg(a, 0, "@objname"));
                var (schema, table) = TableOf(tn);
                var idx = Query("SELECT name, \"unique\", origin FROM pragma_index_list(@t, @s) ORDER BY seq", false, new() { ["@t"] = table, ["@s"] = schema });
                if (idx.Rows.Count == 0) { o.Info($"The object '{tn}' does not have any indexes, or you do not have permissions."); return; }
                var rows = idx.Rows.Select(r =>
                {
                    string iname = (string)r[0], origin = (string)r[2]; bool unique = (long)r[1] != 0;
                    var keys = Query("SELECT name FROM pragma_index_info(@i, @s) ORDER BY seqno", false, new() { ["@i"] = iname, ["@s"] = schema }).Rows.Select(k => (string)k[0]);
                    // Only primary-key indexes are described as clustered, and every index is
                    // placed on PRIMARY. SQL Server reports each index's actual clustering and
                    // filegroup.
                    string desc = (origin == "pk" ? "clustered" : "nonclustered") + (unique ? ", unique" : "") + (origin == "pk" ? ", primary key" : origin == "u" ? ", unique key" : "") + " located on PRIMARY";
                    return new object[] { origin == "pk" ? "PK_" + table : origin == "u" ? "UQ_" + table + "_" + r[0].ToString().Split('_').Last() : iname, desc, string.Join(", ", keys) };
                });
                o.Rows(Make(new[] { "index_name", "index_description", "index_keys" }, new[] { Kind.Str, Kind.Str, Kind.Str }, rows.ToList()));
                return;
            }
            case "sp_helpuser":
            {
                var users = Query("SELECT login FROM main.__users ORDER BY login", false).Rows;
                var rows = users.Select((u, i) =>
                {
                    string login = (string)u[0]; bool dbo = login.Equals("sa", StringComparison.OrdinalIgnoreCase);
                    return new object[] { dbo ? "dbo" : login, dbo ? "db_owner" : "public", login, Catalog, "dbo", (short)(i + 1) };
                });
                o.Rows(Make(new[] { "UserName", "RoleName", "LoginName", "DefDBName", "DefSchemaName", "UserID" },
                    new[] { Kind.Str, Kind.Str, Kind.Str, Kind.Str, Kind.Str, Kind.I16 }, rows.ToList()));
                return;
            }
            case "sp_linkedservers":
                o.Rows(Make(new[] { "SRV_NAME", "SRV_PROVIDERNAME", "SRV_PRODUCT", "SRV_DATASOURCE", "SRV_PROVIDERSTRING", "SRV_LOCATION", "SRV_CAT" },
                    Enumerable.Repeat(Kind.Str, 7).ToArray(),
                    Master("SELECT name, provider, product, datasrc, NULL, NULL, cat FROM __linkedservers WHERE source = @p0 ORDER BY name", src)));
                return;
            case "sp_addlinkedserver":
            {
                string server = Convert.ToString(Arg(a, 0, "@server"));
                lock (Engine.Lock)
                {
                    if (Master("SELECT 1 FROM __linkedservers WHERE source = @p0 AND name = @p1", src, server).Count > 0)
                        throw new SqlError(15028, $"The server '{server}' already exists.");
                    Master("INSERT INTO __linkedservers VALUES(@p0, @p1, @p2, @p3, @p4, @p5)", src, server, Arg(a, 1, "@srvproduct"),
                        Arg(a, 2, "@provider") ?? "SQLNCLI", Arg(a, 3, "@datasrc") ?? server, Arg(a, 5, "@catalog"));
                }
                return;
            }
            case "sp_addlinkedsrvlogin":
            {
                string server = Convert.ToString(Arg(a, 0, "@rmtsrvname"));
                lock (Engine.Lock)
                {
                    if (Master("SELECT 1 FROM __linkedservers WHERE source = @p0 AND name = @p1", src, server).Count == 0)
                        throw new SqlError(15015, $"The server '{server}' does not exist. Use sp_addlinkedserver to add the server.");
                    object local = Arg(a, 2, "@locallogin");
                    Master("DELETE FROM __linkedlogins WHERE source = @p0 AND server = @p1 AND locallogin IS @p2", src, server, local);
                    Master("INSERT INTO __linkedlogins VALUES(@p0, @p1, @p2, @p3, @p4, @p5)", src, server, Arg(a, 1, "@useself"), local,
                        Arg(a, 3, "@rmtuser"), Arg(a, 4, "@rmtpassword"));
                }
                return;
            }
            case "sp_tablecollations_100":
            {
                var (schema, table) = TableOf(Convert.ToString(Arg(a, 0, "@object")));
                var cols = Query("SELECT cid + 1, name, type FROM pragma_table_info(@t, @s) ORDER BY cid", false, new() { ["@t"] = table, ["@s"] = schema });
                // Every text column is reported with one fixed collation name and the same
                // collation bytes, whatever it was declared with. SQL Server reports each column's
                // own collation.
                o.Rows(Make(new[] { "colid", "name", "tds_collation", "collation_name" }, new[] { Kind.I8, Kind.Str, Kind.Bin, Kind.Str },
                    cols.Rows.Select(c => Functions.IsText((string)c[2])
                        ? new object[] { c[0], c[1], W.Coll, "SQL_Latin1_General_CP1_CI_AS" } : new object[] { c[0], c[1], null, null }).ToList()));
                return;
            }
        }
        // Any other name fails with 2812 here, including system procedures SQL Server does
        // provide, such as sp_help.
        throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
    }

    /// <summary>"insert bulk T ([a] Int, ...)": remembers the target for the BulkLoad message.</summary>
    void InsertBulk(List<Tok> s)
    {
        bulkTable = Rewrite(s.Skip(2).TakeWhile(x => !(x.K == T.Op && x.S == "(")).ToList());
    }

    /// <summary>BulkLoad message: COLMETADATA, ROW tokens, DONE; inserts the rows into the table
    /// named by the preceding INSERT BULK.</summary>
    public void BulkLoad(W w, R r)
    {
        var o = new Out(w, false); cancel = false;
        try
        {
            if (r.B() != 0x81) throw new SqlError(4804, "The bulk load data stream is invalid.");
            int n = r.U16(); var types = new R.TI[n]; var names = new string[n];
            for (int i = 0; i < n; i++) { r.U32(); r.U16(); types[i] = r.TypeInfo(); names[i] = r.BVar(); }
            string ins = "INSERT INTO " + bulkTable + " (" + string.Join(", ", names.Select(x => "\"" + x.Replace("\"", "\"\"") + "\"")) + ") VALUES ("
                + string.Join(", ", names.Select((_, i) => "@p" + i)) + ")";
            long count = 0;
            using (var tx = db.BeginTransaction())
            {
                while (r.More)
                {
                    int tok = r.B();
                    if (tok != 0xD1) break;
                    var ps = new Dictionary<string, object>();
                    for (int i = 0; i < n; i++) ps["@p" + i] = Functions.Sqlite(r.Value(types[i]));
                    Exec(ins, ps); count++;
                }
                tx.Commit();
            }
            o.Count(count);
        }
        catch (Exception e) { o.Error((e as SqlError)?.Number ?? 50000, e.Message); }
        o.Finish();
    }
}
