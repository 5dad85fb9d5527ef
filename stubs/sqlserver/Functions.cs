// Stand-in for SQL Server, part 4: T-SQL functions registered on SQLite, SQL Server column
// types from declared types (or from the values of computed columns), and SQL Server error texts.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

static class Functions
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    public static readonly (string name, int xtype)[] Types =
    {
        ("bigint", 127), ("binary", 173), ("bit", 104), ("char", 175), ("date", 40), ("datetime", 61),
        ("datetime2", 42), ("decimal", 106), ("float", 62), ("image", 34), ("int", 56), ("money", 60),
        ("nchar", 239), ("ntext", 99), ("numeric", 108), ("nvarchar", 231), ("real", 59),
        ("smalldatetime", 58), ("smallint", 52), ("smallmoney", 122), ("text", 35), ("tinyint", 48),
        ("uniqueidentifier", 36), ("varbinary", 165), ("varchar", 167), ("xml", 241),
    };

    static string Base(string decl) => (decl ?? "").Split('(')[0].Trim().ToLowerInvariant();
    public static bool IsText(string decl) => Base(decl) is "char" or "varchar" or "nchar" or "nvarchar" or "text" or "ntext" or "sysname";

    public static Kind? KindOfDecl(string decl)
    {
        decl = decl == null ? null : Regex.Replace(decl, @"\s", "");
        string b = Base(decl);
        bool max = decl != null && (decl.Contains("-1") || decl.Contains("max", StringComparison.OrdinalIgnoreCase));
        switch (b)
        {
            case "int": return Kind.I32;
            case "bigint": case "integer": return Kind.I64;
            case "smallint": return Kind.I16;
            case "tinyint": return Kind.I8;
            case "bit": return Kind.Bit;
            case "float": case "real": case "double": case "decimal": case "numeric": case "money": case "smallmoney": return Kind.F64;
            case "datetime": case "smalldatetime": case "date": case "datetime2": case "datetimeoffset": return Kind.Dt;
            case "binary": case "varbinary": case "image": case "blob": case "timestamp": return Kind.Bin;
            case "text": case "ntext": case "xml": return Kind.StrMax;
            case "char": case "varchar": case "nchar": case "nvarchar": case "sysname": case "uniqueidentifier": return max ? Kind.StrMax : Kind.Str;
        }
        return null;
    }

    public static string DeclOf(Kind k) => k switch
    {
        Kind.I8 => "tinyint", Kind.I16 => "smallint", Kind.I32 => "int", Kind.I64 => "bigint", Kind.F64 => "float", Kind.Bit => "bit",
        Kind.Dt => "datetime", Kind.Bin => "varbinary(max)", Kind.Str => "nvarchar(4000)", _ => "nvarchar(max)"
    };

    static readonly Regex DateLike = new(@"^\d{4}-\d{2}-\d{2}([ T]\d{2}:\d{2}(:\d{2}(\.\d{1,7})?)?)?$");

    /// <summary>Decides each column's type and converts the values to it.</summary>
    public static void Kinds(Result r)
    {
        for (int i = 0; i < r.Names.Count; i++)
        {
            var k = KindOfDecl(r.Decl[i]);
            if (k == null)
            {
                bool text = false, real = false, big = false, any = false, dates = true, blob = false;
                foreach (var row in r.Rows)
                {
                    var v = row[i]; if (v == null) continue; any = true;
                    if (v is string s) { text = true; dates &= DateLike.IsMatch(s); }
                    else if (v is double) { real = true; dates = false; }
                    else if (v is long l) { big |= l > int.MaxValue || l < int.MinValue; dates = false; }
                    else { blob = true; dates = false; }
                }
                k = !any ? Kind.I32 : blob ? Kind.Bin : text ? (dates ? Kind.Dt : Kind.Str) : real ? Kind.F64 : big ? Kind.I64 : Kind.I32;
            }
            foreach (var row in r.Rows) row[i] = Coerce(k.Value, row[i]);
            if (k == Kind.Str && r.Rows.Any(row => row[i] is string s && s.Length > 4000)) k = Kind.StrMax;
            r.Kinds.Add(k.Value);
        }
    }

    public static object Coerce(Kind k, object v)
    {
        if (v == null) return null;
        switch (k)
        {
            case Kind.I8: case Kind.I16: case Kind.I32: case Kind.I64:
                if (v is long) return v;
                if (v is double d) return (long)d;
                if (v is string s)
                {
                    if (long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out var l)) return l;
                    // A decimal string such as '12.5' is truncated to 12 here, unlike SQL Server,
                    // which raises a conversion error when a varchar holding a decimal is
                    // converted to int.
                    if (double.TryParse(s.Trim(), NumberStyles.Float, Inv, out var dd)) return (long)dd;
                }
                throw new SqlError(245, $"Conversion failed when converting the varchar value '{v}' to data type int.");
            case Kind.F64:
                if (v is long or double) return Convert.ToDouble(v);
                if (v is string s2 && double.TryParse(s2.Trim(), NumberStyles.Float, Inv, out var f)) return f;
                throw new SqlError(8114, "Error converting data type varchar to float.");
            case Kind.Bit:
                if (v is long or double) return Convert.ToDouble(v) != 0;
                // Here '2' becomes false and unreadable text never fails. In SQL Server, '2'
                // converts to 1 and unreadable text raises a conversion error.
                return v is string s3 && (s3.Trim() == "1" || s3.Trim().Equals("true", StringComparison.OrdinalIgnoreCase));
            case Kind.Dt:
                var dt = ParseDt(v);
                if (dt == null) throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
                return dt.Value;
            case Kind.Bin:
                return v is byte[] ? v : v is string s4 ? System.Text.Encoding.UTF8.GetBytes(s4) : BitConverter.GetBytes(Convert.ToInt64(v)).Reverse().ToArray();
            default:
                return v is string ? v : v is double d2 ? d2.ToString("R", Inv) : v is byte[] b ? "0x" + Convert.ToHexString(b) : Convert.ToString(v, Inv);
        }
    }

    public static DateTime? ParseDt(object v)
    {
        if (v is long or double) return new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(v));
        if (v is string s && DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces, out var d)) return d;
        return null;
    }

    public static string DtText(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);

    /// <summary>A .NET value (RPC parameter, bulk row) as SQLite stores it.</summary>
    public static object Sqlite(object v) => v switch
    {
        null => null, DBNull => null, DateTime d => DtText(d), bool b => b ? 1L : 0L,
        byte or short or int or long => Convert.ToInt64(v), float or decimal => Convert.ToDouble(v), _ => v
    };

    public static void BindValue(sqlite3_stmt st, int i, object v)
    {
        v = Sqlite(v);
        if (v == null) raw.sqlite3_bind_null(st, i);
        else if (v is long l) raw.sqlite3_bind_int64(st, i, l);
        else if (v is double d) raw.sqlite3_bind_double(st, i, d);
        else if (v is byte[] b) raw.sqlite3_bind_blob(st, i, b);
        else raw.sqlite3_bind_text(st, i, Convert.ToString(v, Inv));
    }

    static object N(object v) => v is DBNull ? null : v;

    public static void Register(SqliteConnection c)
    {
        c.CreateFunction("getdate", () => DtText(DateTime.Now));
        c.CreateFunction("datediff", (string u, object a, object b) => DateDiff(u, ParseDt(N(a)), ParseDt(N(b))));
        c.CreateFunction("datepart", (string u, object a) => ParseDt(N(a)) is DateTime d ? DatePart(u, d) : (long?)null);
        c.CreateFunction("tdtsub", (object a, object b) => ParseDt(N(a)) is DateTime x && ParseDt(N(b)) is DateTime y ? DtText(new DateTime(1900, 1, 1) + (x - y)) : null);
        c.CreateFunction("tplus", (object a, object b) => Plus(N(a), N(b)));
        c.CreateFunction("tconvert", (object[] a) => ConvertTo((string)a[0], N(a[1])));
        c.CreateFunction("xtype", (string d) => (long)(Types.FirstOrDefault(t => t.name == Base(d)).xtype));
    }

    static object Plus(object a, object b)
    {
        if (a == null || b == null) return null;
        if (a is string s && b is string t) return s + t;
        if (a is byte[] x && b is byte[] y) return x.Concat(y).ToArray();
        object Num(object v) => v is string str
            ? (long.TryParse(str.Trim(), NumberStyles.Integer, Inv, out var l) ? l : double.TryParse(str.Trim(), NumberStyles.Float, Inv, out var d) ? d
               : throw new Exception($"Conversion failed when converting the varchar value '{str}' to data type int."))
            : v;
        a = Num(a); b = Num(b);
        // An overflowing sum of two integers falls back to a float here, whereas SQL Server raises
        // an arithmetic overflow error.
        if (a is long la && b is long lb) { try { return checked(la + lb); } catch (OverflowException) { return (double)la + lb; } }
        return Convert.ToDouble(a) + Convert.ToDouble(b);
    }

    static object ConvertTo(string type, object v)
    {
        if (v == null) return null;
        switch (Base(type))
        {
            case "int": case "bigint": case "smallint": case "tinyint":
                return v is string s ? (long.TryParse(s.Trim(), out var l) ? l : throw new Exception($"Conversion failed when converting the varchar value '{s}' to data type int.")) : Convert.ToInt64(Math.Truncate(Convert.ToDouble(v)));
            case "float": case "real": case "decimal": case "numeric": case "money": return Convert.ToDouble(Coerce(Kind.F64, v));
            case "bit": return Convert.ToDouble(Coerce(Kind.F64, v)) != 0 ? 1L : 0L;
            case "datetime": case "smalldatetime": case "datetime2": return ParseDt(v) is DateTime d ? DtText(d) : throw new Exception("Conversion failed when converting date and/or time from character string.");
            // Text that cannot be read as a date gives NULL here, unlike SQL Server's CONVERT to
            // date, which raises a conversion error.
            case "date": return ParseDt(v) is DateTime d2 ? d2.ToString("yyyy-MM-dd", Inv) : null;
            case "varbinary": case "binary": return Coerce(Kind.Bin, v);
        }
        if (v is double f) return f.ToString(Math.Abs(f) >= 1e6 || (f != 0 && Math.Abs(f) < 1e-4) ? "0.#####e+000" : "0.#####", Inv);
        return Coerce(Kind.Str, v);
    }

    static string Unit(string u) => u.ToLowerInvariant() switch
    {
        "year" or "yy" or "yyyy" => "y", "quarter" or "qq" or "q" => "q", "month" or "mm" or "m" => "M", "dayofyear" or "dy" or "y" => "dy",
        "day" or "dd" or "d" => "d", "week" or "wk" or "ww" => "w", "weekday" or "dw" => "dw", "hour" or "hh" => "h",
        "minute" or "mi" or "n" => "mi", "second" or "ss" or "s" => "s", "millisecond" or "ms" => "ms", _ => throw new Exception($"'{u}' is not a recognized datepart option.")
    };

    static long? DateDiff(string u, DateTime? a, DateTime? b)
    {
        if (a == null || b == null) return null;
        DateTime x = a.Value, y = b.Value;
        long Trunc(DateTime d, long ticks) => d.Ticks / ticks;
        return Unit(u) switch
        {
            "y" => y.Year - x.Year, "q" => (y.Year - x.Year) * 4 + (y.Month - 1) / 3 - (x.Month - 1) / 3, "M" => (y.Year - x.Year) * 12 + y.Month - x.Month,
            "d" or "dy" or "dw" => Trunc(y, TimeSpan.TicksPerDay) - Trunc(x, TimeSpan.TicksPerDay),
            "w" => (Trunc(y, TimeSpan.TicksPerDay) - (int)y.DayOfWeek - Trunc(x, TimeSpan.TicksPerDay) + (int)x.DayOfWeek) / 7,
            "h" => Trunc(y, TimeSpan.TicksPerHour) - Trunc(x, TimeSpan.TicksPerHour),
            "mi" => Trunc(y, TimeSpan.TicksPerMinute) - Trunc(x, TimeSpan.TicksPerMinute),
            "s" => Trunc(y, TimeSpan.TicksPerSecond) - Trunc(x, TimeSpan.TicksPerSecond),
            _ => Trunc(y, TimeSpan.TicksPerMillisecond) - Trunc(x, TimeSpan.TicksPerMillisecond),
        };
    }

    static long DatePart(string u, DateTime d) => Unit(u) switch
    {
        "y" => d.Year, "q" => (d.Month - 1) / 3 + 1, "M" => d.Month, "dy" => d.DayOfYear, "d" => d.Day,
        "w" => CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(d, CalendarWeekRule.FirstDay, DayOfWeek.Sunday),
        "dw" => (int)d.DayOfWeek + 1, "h" => d.Hour, "mi" => d.Minute, "s" => d.Second, _ => d.Millisecond,
    };
}

static class Errors
{
    /// <summary>SQLite's message as SQL Server's error (number and text) where the code reads it.</summary>
    public static SqlError Map(string m, string sql, Conn c = null)
    {
        Console.WriteLine($"error: {m}\n  in: {sql}");
        Match x;
        string Bare(string n) => Regex.Replace(n, "^(main|temp)\\.", "");
        if ((x = Regex.Match(m, "^no such table: (.+)$")).Success) return new SqlError(208, $"Invalid object name '{Bare(x.Groups[1].Value)}'.");
        if ((x = Regex.Match(m, "^no such column: (.+)$")).Success)
        {
            string n = x.Groups[1].Value;
            return n.Contains('.') ? new SqlError(4104, $"The multi-part identifier \"{n}\" could not be bound.") : new SqlError(207, $"Invalid column name '{n}'.");
        }
        if ((x = Regex.Match(m, "^(table|view|index|trigger) \"?(.+?)\"? already exists$")).Success)
            return new SqlError(2714, $"There is already an object named '{Bare(x.Groups[2].Value)}' in the database.");
        if ((x = Regex.Match(m, @"^UNIQUE constraint failed: (\w+)\.")).Success || (x = Regex.Match(m, @"^UNIQUE constraint failed: index '(.+)'")).Success)
        {
            string t = x.Groups[1].Value;
            bool pk = m.Contains(".") && c != null && c.PkColumns(t).SequenceEqual(Regex.Matches(m, @"\.(\w+)").Select(g => g.Groups[1].Value), StringComparer.OrdinalIgnoreCase);
            return pk ? new SqlError(2627, $"Violation of PRIMARY KEY constraint 'PK_{t}'. Cannot insert duplicate key in object 'dbo.{t}'.")
                      : new SqlError(2601, $"Cannot insert duplicate key row in object 'dbo.{t}' with unique index 'IX_{t}'.");
        }
        if ((x = Regex.Match(m, @"^NOT NULL constraint failed: (\w+)\.(\w+)")).Success)
            return new SqlError(515, $"Cannot insert the value NULL into column '{x.Groups[2].Value}', table '{c?.Catalog}.dbo.{x.Groups[1].Value}'; column does not allow nulls. INSERT fails.");
        if ((x = Regex.Match(m, "^no such function: (.+)$")).Success) return new SqlError(195, $"'{x.Groups[1].Value}' is not a recognized built-in function name.");
        if ((x = Regex.Match(m, "^near \"(.+?)\": syntax error")).Success) return new SqlError(102, $"Incorrect syntax near '{x.Groups[1].Value}'.");
        if (m.Contains("incomplete input")) return new SqlError(102, "Incorrect syntax near the end of the statement.");
        if (m.Contains("FOREIGN KEY constraint failed")) return new SqlError(547, "The statement conflicted with a FOREIGN KEY constraint.");
        if (m == "interrupted") return new SqlError(0, "Operation cancelled by user.");
        // Unmapped messages keep SQLite's own text under number 50000, so clients see wording SQL
        // Server itself would not produce.
        return new SqlError(50000, m);
    }
}
