// Stand-in for Microsoft SQL Server (which cannot run on these machines).
// A TDS 7.4 server on 127.0.0.1 for Mono's System.Data.SqlClient: logins, SQL batches, RPC
// (sp_executesql, sp_prepexec/sp_execute), SqlBulkCopy, ATTENTION (cancel) and SQL Server-style
// errors. Each catalog is one SQLite file in the data folder; Sql.cs rewrites the T-SQL to SQLite.
// Usage: sqlserver-stub [port=1433] [datadir=/tmp/sql1433] [scriptdir]
using System.Net;
using System.Net.Sockets;
using System.Text;

static class Program
{
    static int Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
        Engine.DataDir = Path.GetFullPath(args.Length > 1 ? args[1] : "/tmp/sql1433");
        Directory.CreateDirectory(Engine.DataDir);
        var existing = new HashSet<string>(Directory.GetFiles(Engine.DataDir, "*.db").Select(f => Path.GetFileName(f)));
        var l = new TcpListener(IPAddress.Loopback, port);
        l.Start();
        if (args.Length > 2 && Directory.Exists(args[2])) Engine.RunScripts(args[2], existing);
        Console.WriteLine($"listening on 127.0.0.1:{port}, data in {Engine.DataDir}");
        File.WriteAllText(Path.Combine(Engine.DataDir, "server.ready"), Environment.ProcessId.ToString());
        while (true)
        {
            var c = l.AcceptTcpClient();
            new Thread(() => { try { new Session(c).Run(); } catch (EndOfStreamException) { } catch (IOException) { } catch (Exception e) { Console.WriteLine("session: " + e); } finally { c.Close(); } }) { IsBackground = true }.Start();
        }
    }
}

/// <summary>Token stream writer (little-endian, TDS tokens).</summary>
class W
{
    public MemoryStream M = new MemoryStream();
    public void B(int b) => M.WriteByte((byte)b);
    public void U16(int v) { B(v); B(v >> 8); }
    public void U32(long v) { for (int i = 0; i < 4; i++) B((int)(v >> (8 * i))); }
    public void U64(long v) { for (int i = 0; i < 8; i++) B((int)(v >> (8 * i))); }
    public void Bytes(byte[] b) => M.Write(b, 0, b.Length);
    public void Uni(string s) => Bytes(Encoding.Unicode.GetBytes(s));
    public void BVar(string s) { s ??= ""; B(s.Length); Uni(s); }
    public void UsVar(string s) { U16(s.Length); Uni(s); }
    public static readonly byte[] Coll = { 0x09, 0x04, 0xd0, 0x00, 0x34 };

    public void Done(int tok, int status, int cmd, long count) { B(tok); U16(status); U16(cmd); U64(count); }
    public void Msg(int tok, int number, int cls, string msg)
    {
        // Every message carries state 1, server name "stub", an empty procedure name and line
        // number 1, whatever the statement, where SQL Server reports its real server name and the
        // line the error arose on.
        var w = new W(); w.U32(number); w.B(1); w.B(cls); w.UsVar(msg); w.BVar("stub"); w.BVar(""); w.U32(1);
        B(tok); U16((int)w.M.Length); Bytes(w.M.ToArray());
    }
    public void Env(int type, string nv, string ov)
    {
        var w = new W(); w.B(type); w.BVar(nv); w.BVar(ov);
        B(0xE3); U16((int)w.M.Length); Bytes(w.M.ToArray());
    }

    public void TypeInfo(Kind k)
    {
        switch (k)
        {
            case Kind.I8: B(0x26); B(1); break;
            case Kind.I16: B(0x26); B(2); break;
            case Kind.I32: B(0x26); B(4); break;
            case Kind.I64: B(0x26); B(8); break;
            case Kind.F64: B(0x6D); B(8); break;
            case Kind.Bit: B(0x68); B(1); break;
            case Kind.Dt: B(0x6F); B(8); break;
            case Kind.Bin: B(0xA5); U16(8000); break;
            case Kind.Str: B(0xE7); U16(8000); Bytes(Coll); break;
            case Kind.StrMax: B(0xE7); U16(0xFFFF); Bytes(Coll); break;
        }
    }

    public void ColMeta(Result r)
    {
        B(0x81); U16(r.Names.Count);
        for (int i = 0; i < r.Names.Count; i++) { U32(0); U16(1); TypeInfo(r.Kinds[i]); BVar(r.Names[i]); }
    }

    public void Value(Kind k, object v)
    {
        switch (k)
        {
            case Kind.I8: case Kind.I16: case Kind.I32: case Kind.I64:
                int n = k == Kind.I8 ? 1 : k == Kind.I16 ? 2 : k == Kind.I32 ? 4 : 8;
                if (v == null) { B(0); break; }
                long l = Convert.ToInt64(v); B(n); for (int i = 0; i < n; i++) B((int)(l >> (8 * i))); break;
            case Kind.F64:
                if (v == null) { B(0); break; }
                B(8); Bytes(BitConverter.GetBytes(Convert.ToDouble(v))); break;
            case Kind.Bit:
                if (v == null) { B(0); break; }
                B(1); B(Convert.ToBoolean(v) ? 1 : 0); break;
            case Kind.Dt:
                if (v == null) { B(0); break; }
                var d = (DateTime)v; var day = d.Date;
                B(8); U32((long)(day - new DateTime(1900, 1, 1)).TotalDays);
                U32((long)Math.Round((d - day).TotalMilliseconds * 0.3)); break;
            case Kind.Bin:
                if (v == null) { U16(0xFFFF); break; }
                var b = (byte[])v; U16(b.Length); Bytes(b); break;
            case Kind.Str:
                if (v == null) { U16(0xFFFF); break; }
                var s = Encoding.Unicode.GetBytes((string)v); U16(s.Length); Bytes(s); break;
            case Kind.StrMax:
                if (v == null) { U64(-1); break; }
                var p = Encoding.Unicode.GetBytes((string)v); U64(p.Length);
                if (p.Length > 0) { U32(p.Length); Bytes(p); }
                U32(0); break;
        }
    }
}

/// <summary>Reads TDS values (RPC parameters, bulk rows) by their TYPE_INFO.</summary>
class R
{
    public byte[] D; public int P;
    public R(byte[] d, int p = 0) { D = d; P = p; }
    public bool More => P < D.Length;
    public int B() => D[P++];
    public int U16() { int v = D[P] | D[P + 1] << 8; P += 2; return v; }
    public long U32() { long v = BitConverter.ToUInt32(D, P); P += 4; return v; }
    public long I64() { long v = BitConverter.ToInt64(D, P); P += 8; return v; }
    public byte[] Take(int n) { var b = new byte[n]; Array.Copy(D, P, b, 0, n); P += n; return b; }
    public string Uni(int chars) { var s = Encoding.Unicode.GetString(D, P, chars * 2); P += chars * 2; return s; }
    public string BVar() => Uni(B());

    public struct TI { public int T, Len, Scale; }

    /// <summary>The types SqlClient sends for parameters and echoes in bulk loads: INTN, BITN, FLTN,
    /// DATETIMN, GUID, NUMERICN (decimal), VARCHAR, NVARCHAR, VARBINARY.</summary>
    public TI TypeInfo()
    {
        var t = new TI { T = B() };
        switch (t.T)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24: t.Len = B(); break;
            case 0x6C: t.Len = B(); B(); t.Scale = B(); break;
            case 0xA7: case 0xE7: t.Len = U16(); P += 5; break;
            case 0xA5: t.Len = U16(); break;
            default: throw new Exception($"unsupported TDS type 0x{t.T:X2}");
        }
        return t;
    }

    byte[] Plp()
    {
        long total = I64();
        if (total == -1) return null;
        var ms = new MemoryStream();
        for (long n; (n = U32()) != 0;) ms.Write(Take((int)n));
        return ms.ToArray();
    }

    public object Value(TI t)
    {
        if (t.T is 0xA7 or 0xE7 or 0xA5)
        {
            byte[] raw;
            if (t.Len == 0xFFFF) raw = Plp();
            else { int n = U16(); raw = n == 0xFFFF ? null : Take(n); }
            if (raw == null) return null;
            if (t.T == 0xA5) return raw;
            return t.T == 0xE7 ? Encoding.Unicode.GetString(raw) : Encoding.Latin1.GetString(raw);
        }
        int len = B();
        if (len == 0) return null;
        int p0 = P; P += len;
        switch (t.T)
        {
            case 0x26:
                return len == 1 ? D[p0] : len == 2 ? BitConverter.ToInt16(D, p0) : len == 4 ? BitConverter.ToInt32(D, p0) : BitConverter.ToInt64(D, p0);
            case 0x68: return D[p0] != 0;
            case 0x6D: return len == 4 ? BitConverter.ToSingle(D, p0) : BitConverter.ToDouble(D, p0);
            case 0x6F: return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(D, p0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(D, p0 + 4) / 0.3));
            case 0x24: return new Guid(D.AsSpan(p0, 16)).ToString();
            default:   // NUMERICN
                var mag = new System.Numerics.BigInteger(D.AsSpan(p0 + 1, len - 1), isUnsigned: true);
                double dv = (double)mag / Math.Pow(10, t.Scale);
                return D[p0] == 1 ? dv : -dv;
        }
    }
}

/// <summary>One client connection: packets, login, requests, attention.</summary>
class Session
{
    readonly TcpClient client; readonly NetworkStream ns;
    readonly Conn conn = new Conn();
    byte[] pendingHeader;

    public Session(TcpClient c) { client = c; ns = c.GetStream(); client.NoDelay = true; }

    void ReadFull(byte[] b, int off, int n)
    {
        while (n > 0) { int k = ns.Read(b, off, n); if (k <= 0) throw new EndOfStreamException(); off += k; n -= k; }
    }

    (int type, byte[] data) ReadMessage()
    {
        var ms = new MemoryStream(); int type;
        while (true)
        {
            var h = pendingHeader ?? new byte[8];
            if (pendingHeader == null) ReadFull(h, 0, 8);
            pendingHeader = null;
            // A pooled connection's first request asks for a reset (status 0x08/0x10).
            if (ms.Length == 0 && (h[1] & 0x18) != 0 && h[0] != 6) conn.Reset();
            type = h[0]; int len = h[2] << 8 | h[3];
            var body = new byte[len - 8]; ReadFull(body, 0, body.Length); ms.Write(body);
            if ((h[1] & 1) != 0) break;
        }
        return (type, ms.ToArray());
    }

    void Send(byte[] data, bool final = true)
    {
        int off = 0; const int max = 8000 - 8;
        do
        {
            int n = Math.Min(max, data.Length - off);
            bool last = off + n >= data.Length;
            var h = new byte[8 + n];
            h[0] = 4; h[1] = (byte)(last && final ? 1 : 0); h[2] = (byte)((n + 8) >> 8); h[3] = (byte)(n + 8); h[6] = 1;
            Array.Copy(data, off, h, 8, n); ns.Write(h, 0, h.Length); off += n;
        } while (off < data.Length);
    }

    public void Run()
    {
        while (true)
        {
            var (type, data) = ReadMessage();
            switch (type)
            {
                case 0x12: Send(new byte[] { 0, 0, 0x0b, 0, 6, 1, 0, 0x11, 0, 1, 0xff, 0x10, 0, 3, 0xe8, 0, 0, 2 }); break;
                case 0x10: Login(data); break;
                case 0x06: var a = new W(); a.Done(0xFD, 0x20, 0, 0); Send(a.M.ToArray()); break;
                case 0x01: case 0x03: case 0x07: Request(type, data); break;
                case 0x0E: Transaction(data); break;
                default: Console.WriteLine($"unknown packet type {type}"); return;
            }
        }
    }

    void Login(byte[] d)
    {
        string Field(int at) { int off = d[at] | d[at + 1] << 8, n = d[at + 2] | d[at + 3] << 8; return Encoding.Unicode.GetString(d, off, n * 2); }
        var w = new W();
        try
        {
            // Only the login name is read and the password is never checked, so any login
            // succeeds, unlike SQL Server, which authenticates it and fails a bad one with error
            // 18456.
            conn.Login = Field(40); conn.ServerName = Field(52).Trim().ToLowerInvariant();
            string db = Field(68); if (db == "") db = "master";
            // Use creates a catalog that does not exist, so a login naming an unknown database
            // opens a new empty one rather than failing with error 4060 as SQL Server does; the
            // catch below sends 4060 only when opening throws.
            conn.Use(db);
            w.Env(1, conn.Catalog, "master");
            w.B(0xE3); w.U16(8); w.B(7); w.B(5); w.Bytes(W.Coll); w.B(0);
            w.B(0xAD); w.U16(50); w.B(1); w.Bytes(new byte[] { 0x74, 0, 0, 4 }); w.BVar("Microsoft SQL Server"); w.Bytes(new byte[] { 0x10, 0, 3, 0xe8 });
            // The packet size is always reported as 8000 and Send always splits at 8000, ignoring
            // the size the client asked for at login, which SQL Server would honour.
            w.Env(4, "8000", "8000");
            w.Done(0xFD, 0, 0, 0);
        }
        catch (Exception e)
        {
            w = new W(); w.Msg(0xAA, 4060, 14, "Cannot open database requested by the login. " + e.Message); w.Done(0xFD, 2, 0, 0);
        }
        Send(w.M.ToArray());
    }

    /// <summary>Runs a request on a worker while this thread sends a non-final DONE(MORE) packet
    /// every ~50 ms and watches for an ATTENTION packet: Mono's Cancel() can send only while its
    /// reader is between packets, so frequent packets make it prompt (~0.1-0.3 s).</summary>
    void Request(int type, byte[] data)
    {
        var task = Task.Run(() =>
        {
            var w = new W();
            if (type == 0x01) conn.Batch(w, Encoding.Unicode.GetString(data, SkipHeaders(data), data.Length - SkipHeaders(data)));
            else if (type == 0x03) conn.Rpc(w, new R(data, SkipHeaders(data)));
            else conn.BulkLoad(w, new R(data));
            return w.M.ToArray();
        });
        bool attention = false;
        while (Task.WaitAny(new Task[] { task }, 50) < 0)   // unlike Wait, WaitAny does not throw when the request failed
        {
            if (!attention) { var k = new W(); k.Done(0xFD, 1, 0, 0); Send(k.M.ToArray(), false); }
            while (!attention && client.Available >= 8)
            {
                var h = new byte[8]; ReadFull(h, 0, 8);
                if (h[0] == 6) { attention = true; conn.Interrupt(); if (Conn.Trace) Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} attention"); }
                else { pendingHeader = h; break; }
            }
        }
        byte[] reply;
        try { reply = task.Result; }
        catch (Exception e) { var w = new W(); w.Msg(0xAA, 50000, 16, e.InnerException?.Message ?? e.Message); w.Done(0xFD, 2, 0, 0); reply = w.M.ToArray(); }
        if (attention) { var w = new W(); w.Done(0xFD, 0x20, 0, 0); reply = w.M.ToArray(); if (Conn.Trace) Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} attention answered"); }
        Send(reply);
    }

    /// <summary>Transaction manager request (SqlConnection.BeginTransaction, Commit, Rollback).</summary>
    void Transaction(byte[] d)
    {
        int req = BitConverter.ToUInt16(d, SkipHeaders(d));
        // Every transaction gets descriptor 1, where SQL Server hands out a distinct descriptor
        // for each transaction.
        var w = new W(); var id = BitConverter.GetBytes(1L);
        try
        {
            if (req is not (5 or 7 or 8)) throw new SqlError(50000, $"Transaction manager request {req} is not supported.");
            conn.Tran(req == 5 ? "BEGIN" : req == 7 ? "COMMIT" : "ROLLBACK");
            w.B(0xE3); w.U16(11); w.B(req == 5 ? 8 : req == 7 ? 9 : 10);
            if (req == 5) { w.B(8); w.Bytes(id); w.B(0); } else { w.B(0); w.B(8); w.Bytes(id); }
            w.Done(0xFD, 0, 0, 0);
        }
        catch (Exception e) { w = new W(); w.Msg(0xAA, (e as SqlError)?.Number ?? 3902, 16, e.Message); w.Done(0xFD, 2, 0, 0); }
        Send(w.M.ToArray());
    }

    static int SkipHeaders(byte[] d) => d.Length >= 4 ? (int)BitConverter.ToUInt32(d, 0) : 0;
}
