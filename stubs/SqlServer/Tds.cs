// SQL Server stand-in: the TDS side (packets, login, batches, RPC, transactions, result tokens).
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// Speaks the server side of TDS over a TCP connection. Session.Run reads whole messages from
/// packets with 8-byte headers and dispatches on the message type to the prelogin, login, SQL
/// batch, RPC or transaction handlers. Each handler writes response tokens into a TdsWriter, whose
/// Finish clears the "more" bit of the last DONE before Send splits the buffer into packets.
/// TdsReader parses incoming type info and parameter values. Col describes outgoing column and
/// return-value types, built from a .NET value, a PostgreSQL result column or an incoming parameter
/// type. Exceptions other than I/O become an error token plus a DONE with error status, and
/// prepared statements and the packet size persist across messages of one session.
/// </summary>
sealed class Col
{
    public byte Type; public int Len; public byte Prec, Scale; public bool Max; public string Name = "";
    /// <summary>
    /// Every string column, and the collation change sent at login, use this one fixed collation,
    /// whereas SQL Server reports the collation of each column and database.
    /// </summary>
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public static Col ForValue(object v) => v switch
    {
        null => new Col { Type = 0xE7 },
        bool => new Col { Type = 0x68, Len = 1 },
        byte => new Col { Type = 0x26, Len = 1 },
        short => new Col { Type = 0x26, Len = 2 },
        int => new Col { Type = 0x26, Len = 4 },
        long => new Col { Type = 0x26, Len = 8 },
        decimal d => new Col { Type = 0x6C, Len = 17, Prec = 38, Scale = (byte)((decimal.GetBits(d)[3] >> 16) & 0xFF) },
        double => new Col { Type = 0x6D, Len = 8 },
        float => new Col { Type = 0x6D, Len = 4 },
        DateTime => new Col { Type = 0x2A, Scale = 7 },
        DateTimeOffset => new Col { Type = 0x2B, Scale = 7 },
        TimeSpan => new Col { Type = 0x29, Scale = 7 },
        Guid => new Col { Type = 0x24, Len = 16 },
        byte[] b => new Col { Type = 0xA5, Max = b.Length > 8000 },
        _ => new Col { Type = 0xE7, Max = v.ToString().Length > 4000 },
    };

    // The column type of a PostgreSQL result column, widened to fit every value it holds.
    public static Col ForResult(string name, Type t, string pgType, List<object[]> rows, int i)
    {
        Col c;
        if (t == typeof(DateTime) && pgType == "date") c = new Col { Type = 0x28 };
        else if (t == typeof(decimal)) c = new Col { Type = 0x6C, Len = 17, Prec = 38 };
        else if (t == typeof(string) || t == typeof(byte[]) || t == typeof(bool) || t == typeof(short) || t == typeof(int) || t == typeof(long)
                 || t == typeof(double) || t == typeof(float) || t == typeof(DateTime) || t == typeof(TimeSpan) || t == typeof(Guid) || t == typeof(DateTimeOffset))
            c = ForValue(t == typeof(string) ? "" : t == typeof(byte[]) ? Array.Empty<byte>() : Activator.CreateInstance(t));
        else c = new Col { Type = 0xE7 };
        if (t == typeof(DateTimeOffset)) c = new Col { Type = 0x2A, Scale = 7 };
        foreach (var r in rows)
        {
            var v = r[i];
            if (v == null) continue;
            if (c.Type == 0x6C && v is decimal d) c.Scale = Math.Max(c.Scale, (byte)((decimal.GetBits(d)[3] >> 16) & 0xFF));
            else if (c.Type == 0xE7 && Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture).Length > 4000) c.Max = true;
            else if (c.Type == 0xA5 && v is byte[] b && b.Length > 8000) c.Max = true;
        }
        c.Name = name;
        return c;
    }

    // The type of an incoming RPC parameter, for sending its value back.
    public static Col ForParam(TInfo ti) => ti.Type switch
    {
        0x30 or 0x34 or 0x38 or 0x7F or 0x26 => new Col { Type = 0x26, Len = ti.Len },
        0x32 or 0x68 => new Col { Type = 0x68, Len = 1 },
        0x3B or 0x3E or 0x6D => new Col { Type = 0x6D, Len = ti.Len },
        0x6A or 0x6C or 0x37 or 0x3F or 0x3C or 0x7A or 0x6E => new Col { Type = 0x6C, Len = 17, Prec = 38, Scale = ti.Type is 0x3C or 0x7A or 0x6E ? (byte)4 : ti.Scale },
        0x3A or 0x3D or 0x6F or 0x2A or 0x2B => new Col { Type = 0x2A, Scale = 7 },
        0x28 => new Col { Type = 0x28 },
        0x29 => new Col { Type = 0x29, Scale = 7 },
        0x24 => new Col { Type = 0x24, Len = 16 },
        0xA5 or 0xAD or 0x22 => new Col { Type = 0xA5, Max = true },
        _ => new Col { Type = 0xE7, Max = true },
    };
}

sealed class TInfo { public byte Type; public int Len; public byte Prec, Scale; }

sealed class TdsWriter
{
    readonly MemoryStream ms = new();
    readonly BinaryWriter w;
    int lastDone = -1;
    public TdsWriter() { w = new BinaryWriter(ms); }
    public byte[] ToArray() => ms.ToArray();
    public void B(int v) => w.Write((byte)v);
    public void U16(int v) => w.Write((ushort)v);
    public void I32(int v) => w.Write(v);
    public void I64(long v) => w.Write(v);
    public void Bytes(byte[] b) => w.Write(b);
    public void Ucs(string s) => w.Write(Encoding.Unicode.GetBytes(s));
    public void BVar(string s) { B(s.Length); Ucs(s); }
    public void UsVar(string s) { U16(s.Length); Ucs(s); }

    // Every DONE is written with "more" set; Finish clears it on the last one.
    public void Done(int token, int status, int cmd, long count)
    {
        lastDone = (int)ms.Position;
        B(token); U16(status | 1); U16(cmd); I64(count);
    }

    public byte[] Finish()
    {
        if (lastDone < 0) Done(0xFD, 0, 0, 0);
        var b = ToArray();
        b[lastDone + 1] &= 0xFE;
        return b;
    }

    public void Message(bool error, int number, int cls, string text, string proc = "", int line = 1)
    {
        var body = new TdsWriter();
        // The state is always 1, the line is 1 unless passed, and the server name is fixed,
        // whereas SQL Server reports the real state, its instance name and the line of the failing
        // statement.
        body.I32(number); body.B(1); body.B(cls); body.UsVar(text); body.BVar("SQLSTANDIN"); body.BVar(proc); body.I32(line);
        var b = body.ToArray();
        B(error ? 0xAA : 0xAB); U16(b.Length); Bytes(b);
    }

    public void EnvChange(int type, string nv, string ov)
    {
        B(0xE3); U16(3 + 2 * (nv.Length + ov.Length)); B(type); BVar(nv); BVar(ov);
    }

    public void EnvBytes(int type, byte[] nv, byte[] ov)
    {
        B(0xE3); U16(3 + nv.Length + ov.Length); B(type); B(nv.Length); Bytes(nv); B(ov.Length); Bytes(ov);
    }

    public void ColMetadata(List<Col> cols)
    {
        B(0x81); U16(cols.Count);
        foreach (var c in cols) { I32(0); U16(0x0009); TypeInfo(c); BVar(c.Name); }
    }

    public void Row(List<Col> cols, object[] row)
    {
        B(0xD1);
        for (int i = 0; i < cols.Count; i++) Value(cols[i], row[i]);
    }

    public void ReturnValue(int ordinal, string name, Col c, object v)
    {
        B(0xAC); U16(ordinal); BVar(name); B(1); I32(0); U16(0x0009); TypeInfo(c); Value(c, v);
    }

    public void TypeInfo(Col c)
    {
        B(c.Type);
        switch (c.Type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x24: B(c.Len); break;
            case 0x6C: B(17); B(c.Prec); B(c.Scale); break;
            case 0x29: case 0x2A: case 0x2B: B(c.Scale); break;
            case 0xE7: U16(c.Max ? 0xFFFF : 8000); Bytes(Col.Collation); break;
            case 0xA5: U16(c.Max ? 0xFFFF : 8000); break;
        }
    }

    void Plp(byte[] b)
    {
        if (b == null) { I64(-1); return; }
        I64(b.Length);
        if (b.Length > 0) { I32(b.Length); Bytes(b); }
        I32(0);
    }

    void Time(TimeSpan t) { var ticks = t.Ticks % TimeSpan.TicksPerDay; for (int i = 0; i < 5; i++) B((int)(ticks >> (8 * i))); }
    void Date(DateTime d) { var days = (int)(d.Date - DateTime.MinValue).TotalDays; B(days); B(days >> 8); B(days >> 16); }

    public void Value(Col c, object v)
    {
        var inv = System.Globalization.CultureInfo.InvariantCulture;
        if (v is DBNull) v = null;
        switch (c.Type)
        {
            case 0x26:
                if (v == null) { B(0); break; }
                B(c.Len);
                var l = Convert.ToInt64(v, inv);
                if (c.Len == 1) B((byte)l); else if (c.Len == 2) w.Write((short)l); else if (c.Len == 4) w.Write((int)l); else w.Write(l);
                break;
            case 0x68:
                if (v == null) B(0); else { B(1); B(Convert.ToBoolean(v, inv) ? 1 : 0); }
                break;
            case 0x6D:
                if (v == null) B(0); else if (c.Len == 4) { B(4); w.Write(Convert.ToSingle(v, inv)); } else { B(8); w.Write(Convert.ToDouble(v, inv)); }
                break;
            case 0x24:
                if (v == null) B(0); else { B(16); Bytes(v is Guid g ? g.ToByteArray() : Guid.Parse(v.ToString()).ToByteArray()); }
                break;
            case 0x6C:
                if (v == null) { B(0); break; }
                var d = Convert.ToDecimal(v, inv);
                var bits = decimal.GetBits(d);
                var m = new BigInteger((uint)bits[0]) | (new BigInteger((uint)bits[1]) << 32) | (new BigInteger((uint)bits[2]) << 64);
                int scale = (bits[3] >> 16) & 0xFF;
                if (scale < c.Scale) m *= BigInteger.Pow(10, c.Scale - scale);
                else if (scale > c.Scale) m /= BigInteger.Pow(10, scale - c.Scale);
                var mb = new byte[16];
                m.TryWriteBytes(mb, out _, isUnsigned: true);
                B(17); B(d < 0 ? 0 : 1); Bytes(mb);
                break;
            case 0x28:
                if (v == null) B(0); else { B(3); Date(Convert.ToDateTime(v, inv)); }
                break;
            case 0x29:
                if (v == null) B(0); else { B(5); Time(v is TimeSpan ts ? ts : Convert.ToDateTime(v, inv).TimeOfDay); }
                break;
            case 0x2A:
                if (v == null) { B(0); break; }
                var dt = v is DateTimeOffset o ? o.LocalDateTime : v is DateTime x && x.Kind == DateTimeKind.Utc ? x.ToLocalTime() : Convert.ToDateTime(v, inv);
                B(8); Time(dt.TimeOfDay); Date(dt);
                break;
            case 0x2B:
                if (v == null) { B(0); break; }
                var dto = v is DateTimeOffset dd ? dd : new DateTimeOffset(Convert.ToDateTime(v, inv));
                B(10); Time(dto.UtcDateTime.TimeOfDay); Date(dto.UtcDateTime); w.Write((short)dto.Offset.TotalMinutes);
                break;
            case 0xA5:
                var bin = v as byte[];
                if (c.Max) Plp(bin); else if (bin == null) U16(0xFFFF); else { U16(bin.Length); Bytes(bin); }
                break;
            default:
                var s = v == null ? null : Encoding.Unicode.GetBytes(v is DateTime t ? t.ToString("yyyy-MM-dd HH:mm:ss.fff", inv) : Convert.ToString(v, inv));
                if (c.Max) Plp(s); else if (s == null) U16(0xFFFF); else { U16(s.Length); Bytes(s); }
                break;
        }
    }
}

sealed class TdsReader
{
    readonly byte[] d; public int P;
    public TdsReader(byte[] data, int pos = 0) { d = data; P = pos; }
    public bool End => P >= d.Length;
    public byte Peek => d[P];
    public byte B() => d[P++];
    public ushort U16() { var v = BitConverter.ToUInt16(d, P); P += 2; return v; }
    public int I32() { var v = BitConverter.ToInt32(d, P); P += 4; return v; }
    public long I64() { var v = BitConverter.ToInt64(d, P); P += 8; return v; }
    public byte[] Bytes(int n) { var b = new byte[n]; Array.Copy(d, P, b, 0, n); P += n; return b; }
    public string Ucs(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
    public string BVar() => Ucs(B());
    public string Rest() => Encoding.Unicode.GetString(d, P, d.Length - P);
    public void SkipHeaders() { int n = I32(); P += n - 4; }

    public TInfo TypeInfo()
    {
        var t = new TInfo { Type = B() };
        switch (t.Type)
        {
            case 0x1F: t.Len = 0; break;
            case 0x30: case 0x32: t.Len = 1; break;
            case 0x34: t.Len = 2; break;
            case 0x38: case 0x3A: case 0x3B: case 0x7A: t.Len = 4; break;
            case 0x3C: case 0x3D: case 0x3E: case 0x7F: t.Len = 8; break;
            case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: t.Len = B(); break;
            case 0x6A: case 0x6C: case 0x37: case 0x3F: t.Len = B(); t.Prec = B(); t.Scale = B(); break;
            case 0x28: break;
            case 0x29: case 0x2A: case 0x2B: t.Scale = B(); break;
            case 0xA5: case 0xAD: t.Len = U16(); break;
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: t.Len = U16(); P += 5; break;
            case 0x23: case 0x63: t.Len = I32(); P += 5; break;
            case 0x22: t.Len = I32(); break;
            // Any xml schema collection names are read and dropped, and an xml value is always
            // read as PLP.
            case 0xF1: if (B() == 1) { BVar(); BVar(); Ucs(U16()); } t.Len = 0xFFFF; break;
            // Types not listed, such as sql_variant, table-valued and CLR user-defined parameters,
            // are rejected with error 8009, whereas SQL Server accepts them.
            default: throw new SqlError(8009, $"The incoming parameter type 0x{t.Type:X2} is not supported.");
        }
        return t;
    }

    byte[] Plp()
    {
        var total = I64();
        if (total == -1) return null;
        var ms = new MemoryStream();
        for (int n = I32(); n > 0; n = I32()) ms.Write(Bytes(n));
        return ms.ToArray();
    }

    static readonly Encoding Ansi = CodePagesEncodingProvider.Instance.GetEncoding(1252);
    static readonly DateTime D1900 = new(1900, 1, 1);

    public object Value(TInfo t)
    {
        byte[] b;
        switch (t.Type)
        {
            case 0x1F: return null;
            case 0x30: case 0x32: case 0x34: case 0x38: case 0x3A: case 0x3B: case 0x7A: case 0x3C: case 0x3D: case 0x3E: case 0x7F:
                b = Bytes(t.Len); break;
            case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xF1:
                if (t.Len == 0xFFFF) b = Plp();
                else { int n = U16(); b = n == 0xFFFF ? null : Bytes(n); }
                break;
            case 0x23: case 0x63: case 0x22:
                { int n = I32(); b = n == -1 ? null : Bytes(n); }
                break;
            default:
                { int n = B(); b = n == 0 ? null : Bytes(n); }
                break;
        }
        if (b == null) return null;
        switch (t.Type)
        {
            case 0x30: return b[0];
            case 0x32: case 0x68: return b[0] != 0;
            case 0x34: case 0x38: case 0x7F: case 0x26:
                return b.Length switch { 1 => (object)b[0], 2 => BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) };
            case 0x3B: case 0x3E: case 0x6D: return b.Length == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
            case 0x3C: case 0x7A: case 0x6E:
                return b.Length == 4 ? BitConverter.ToInt32(b) / 10000m : (((long)BitConverter.ToInt32(b) << 32) | BitConverter.ToUInt32(b, 4)) / 10000m;
            case 0x3A: case 0x3D: case 0x6F:
                return b.Length == 4 ? D1900.AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2))
                                     : D1900.AddDays(BitConverter.ToInt32(b)).AddTicks((long)Math.Round(BitConverter.ToUInt32(b, 4) * 10000000.0 / 300));
            case 0x6A: case 0x6C: case 0x37: case 0x3F:
                {
                    var m = new byte[16];
                    Array.Copy(b, 1, m, 0, Math.Min(16, b.Length - 1));
                    return new decimal(BitConverter.ToInt32(m, 0), BitConverter.ToInt32(m, 4), BitConverter.ToInt32(m, 8), b[0] == 0, t.Scale);
                }
            case 0x24: return new Guid(b);
            case 0x28: return DateTime.MinValue.AddDays(b[0] | b[1] << 8 | b[2] << 16);
            case 0x29: return new TimeSpan(Ticks(b, b.Length, t.Scale));
            case 0x2A:
                return DateTime.MinValue.AddDays(b[^3] | b[^2] << 8 | b[^1] << 16).AddTicks(Ticks(b, b.Length - 3, t.Scale));
            case 0x2B:
                {
                    var utc = DateTime.MinValue.AddDays(b[^5] | b[^4] << 8 | b[^3] << 16).AddTicks(Ticks(b, b.Length - 5, t.Scale));
                    var off = TimeSpan.FromMinutes(BitConverter.ToInt16(b, b.Length - 2));
                    return new DateTimeOffset(utc + off, off);
                }
            case 0xA5: case 0xAD: case 0x22: return b;
            case 0xA7: case 0xAF: case 0x23: return Ansi.GetString(b);
            default: return Encoding.Unicode.GetString(b);
        }
    }

    static long Ticks(byte[] b, int n, int scale)
    {
        long v = 0;
        for (int i = n - 1; i >= 0; i--) v = (v << 8) | b[i];
        for (int i = scale; i < 7; i++) v *= 10;
        return v;
    }
}

sealed class Param { public string Name; public bool Output; public TInfo Type; public object Value; }

sealed partial class Session
{
    readonly TcpClient client;
    readonly NetworkStream ns;
    int packetSize = 4096;
    byte packetId;
    readonly Dictionary<int, (string decl, string sql)> prepared = new();

    public Session(TcpClient c) { client = c; ns = c.GetStream(); }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, status, data) = ReadMessage();
                if (data == null) break;
                if ((status & 0x18) != 0) Reset();
                var w = new TdsWriter();
                try
                {
                    switch (type)
                    {
                        case 0x12: Prelogin(w); break;
                        case 0x10: Login(data, w); break;
                        case 0x01: RunBatch(data, w); break;
                        case 0x03: Rpc(data, w); break;
                        case 0x0E: TransactionRequest(data, w); break;
                        case 0x06: w.Done(0xFD, 0x20, 0, 0); break;
                        default: throw new SqlError(4002, $"Unsupported TDS message type {type}.");
                    }
                }
                catch (Exception e) when (e is not IOException)
                {
                    var err = e as SqlError ?? new SqlError(50000, e.Message);
                    if (err != e) Console.Error.WriteLine(e);
                    w.Message(true, err.Number, err.Class, err.Message);
                    w.Done(0xFD, 2, 0, 0);
                }
                var outb = type == 0x12 ? w.ToArray() : w.Finish();
                Send(outb);
                if (type == 0x10 && Pg == null) break;
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally
        {
            try { Pg?.Dispose(); } catch { }
            client.Close();
        }
    }

    (int, int, byte[]) ReadMessage()
    {
        var ms = new MemoryStream();
        int type = 0, status = 0, first = -1;
        var h = new byte[8];
        do
        {
            if (!ReadFull(h, 8)) return (0, 0, null);
            type = h[0];
            status = h[1];
            if (first < 0) first = status;
            var body = new byte[((h[2] << 8) | h[3]) - 8];
            if (!ReadFull(body, body.Length)) return (0, 0, null);
            ms.Write(body);
        } while ((status & 1) == 0);
        return (type, first, ms.ToArray());
    }

    bool ReadFull(byte[] b, int n)
    {
        int got = 0;
        while (got < n)
        {
            int r = ns.Read(b, got, n - got);
            if (r <= 0) return false;
            got += r;
        }
        return true;
    }

    void Send(byte[] data)
    {
        int max = packetSize - 8, pos = 0;
        do
        {
            int n = Math.Min(max, data.Length - pos);
            var p = new byte[n + 8];
            p[0] = 4;
            p[1] = (byte)(pos + n >= data.Length ? 1 : 0);
            p[2] = (byte)((n + 8) >> 8);
            p[3] = (byte)(n + 8);
            // Header bytes 4 and 5 stay zero, whereas SQL Server puts the session's SPID there.
            p[6] = ++packetId;
            Array.Copy(data, pos, p, 8, n);
            ns.Write(p, 0, p.Length);
            pos += n;
        } while (pos < data.Length);
    }

    void Prelogin(TdsWriter w)
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS (off)
        byte[][] opts = { new byte[] { 12, 0, 7, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, Array.Empty<byte>(), new byte[] { 0 } };
        int off = opts.Length * 5 + 1;
        for (int i = 0; i < opts.Length; i++)
        {
            w.B(i); w.B(off >> 8); w.B(off); w.B(0); w.B(opts[i].Length);
            off += opts[i].Length;
        }
        w.B(0xFF);
        foreach (var o in opts) w.Bytes(o);
    }

    void Login(byte[] data, TdsWriter w)
    {
        var r = new TdsReader(data);
        string Field(int at) { r.P = at; int off = r.U16(), len = r.U16(); r.P = off; return r.Ucs(len); }
        // Only the TDS version, packet size, language and database are read, and no user name or
        // password is checked, unlike SQL Server, which authenticates the login.
        r.P = 4;
        var version = r.Bytes(4);
        packetSize = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(data, 8)));
        Language = Field(64);
        var db = Field(68);
        // An empty database name falls back to master here, whereas SQL Server uses the login's
        // default database.
        if (db == "") db = "master";
        Open(db);
        w.EnvChange(1, db, "master");
        w.Message(false, 5701, 0, $"Changed database context to '{db}'.");
        w.EnvBytes(7, Col.Collation, Array.Empty<byte>());
        w.EnvChange(2, Language == "" ? "us_english" : Language, "");
        var ack = new TdsWriter();
        ack.B(1);
        ack.Bytes(version[0] == 4 && version[3] == 0x74 ? new byte[] { 0x74, 0, 0, 4 } : new byte[] { version[3], version[2], version[1], version[0] });
        ack.BVar("Microsoft SQL Server"); ack.B(12); ack.B(0); ack.B(0x07); ack.B(0xD0);
        var a = ack.ToArray();
        w.B(0xAD); w.U16(a.Length); w.Bytes(a);
        w.EnvChange(4, packetSize.ToString(), "4096");
        w.Done(0xFD, 0, 0, 0);
    }

    void RunBatch(byte[] data, TdsWriter w)
    {
        var r = new TdsReader(data);
        r.SkipHeaders();
        var sql = r.Rest();
        new Runner(this, w, false).RunText(sql, new Vars());
    }

    static string ProcName(int id) => id switch { 10 => "sp_executesql", 11 => "sp_prepare", 12 => "sp_execute", 13 => "sp_prepexec", 15 => "sp_unprepare", _ => "sp_" + id };

    void Rpc(byte[] data, TdsWriter w)
    {
        var r = new TdsReader(data);
        r.SkipHeaders();
        while (!r.End)
        {
            int nameLen = r.U16();
            var proc = nameLen == 0xFFFF ? ProcName(r.U16()) : r.Ucs(nameLen);
            r.U16();
            var ps = new List<Param>();
            while (!r.End && r.Peek != 0xFF && r.Peek != 0x80 && r.Peek != 0xFE)
            {
                var p = new Param { Name = r.BVar() };
                p.Output = (r.B() & 1) != 0;
                p.Type = r.TypeInfo();
                p.Value = r.Value(p.Type);
                ps.Add(p);
            }
            if (!r.End) r.B();
            RunRpc(proc, ps, w);
        }
    }

    void RunRpc(string proc, List<Param> ps, TdsWriter w)
    {
        var runner = new Runner(this, w, true);
        var vars = new Vars();
        int status = 0;
        string sql = null;
        int first = 0;
        var name = proc.ToLowerInvariant();
        if (name.StartsWith("dbo.")) name = name[4..];
        switch (name)
        {
            case "sp_executesql": sql = (string)ps[0].Value; first = 2; break;
            case "sp_prepexec":
                {
                    int h = prepared.Count + 1;
                    prepared[h] = ((string)ps[1].Value, (string)ps[2].Value);
                    ps[0].Value = h;
                    sql = (string)ps[2].Value; first = 3; break;
                }
            case "sp_prepare":
                {
                    int h = prepared.Count + 1;
                    prepared[h] = ((string)ps[1].Value, (string)ps[2].Value);
                    ps[0].Value = h; break;
                }
            case "sp_execute": sql = prepared[Convert.ToInt32(ps[0].Value)].sql; first = 1; break;
            case "sp_unprepare": prepared.Remove(Convert.ToInt32(ps[0].Value)); break;
        }
        // A name starting with sp_ other than the five handled above fails with error 2812, where
        // SQL Server would run the system procedure of that name.
        try
        {
            if (sql != null)
            {
                for (int i = first; i < ps.Count; i++) vars.Set(ps[i].Name, ps[i].Value);
                runner.RunText(sql, vars);
            }
            else if (!name.StartsWith("sp_"))
            {
                var args = ps.Select(p => new Arg { Name = p.Name, Value = p.Value, Output = p.Output }).ToList();
                status = runner.CallProc(proc, args);
                for (int i = 0; i < ps.Count; i++) ps[i].Value = args[i].Value;
            }
            else if (sql == null && name != "sp_prepare" && name != "sp_unprepare")
                throw new SqlError(2812, $"Could not find stored procedure '{proc}'.");
        }
        catch (SqlError e)
        {
            w.Message(true, e.Number, e.Class, e.Message, proc);
            w.Done(0xFE, 2, 0xE0, 0);
            return;
        }
        w.B(0x79); w.I32(status);
        for (int i = 0; i < ps.Count; i++)
        {
            if (!ps[i].Output) continue;
            var v = ps[i].Value;
            if (sql != null && i >= first) v = vars.Get(ps[i].Name);
            // Output parameters come back with widened types (integers as intn, money types as
            // decimal with scale 4, date-times other than date and time as datetime2, strings and
            // xml as nvarchar(max), binaries as varbinary(max)), unlike SQL Server, which returns
            // each parameter's declared type.
            w.ReturnValue(i, ps[i].Name, Col.ForParam(ps[i].Type), v);
        }
        w.Done(0xFE, 0, 0xE0, 0);
    }

    void TransactionRequest(byte[] data, TdsWriter w)
    {
        var r = new TdsReader(data);
        r.SkipHeaders();
        int type = r.U16();
        switch (type)
        {
            case 5: r.B(); BeginTran(w); break;
            case 7:
            case 8:
                {
                    var name = r.End ? "" : r.BVar();
                    int flags = r.End ? 0 : r.B();
                    if (type == 8 && name != "") RollbackTo(name);
                    else if (type == 7) Commit(w, true); else Rollback(w);
                    if ((flags & 1) != 0) BeginTran(w);
                    break;
                }
            case 9: Savepoint(r.BVar()); break;
            // Only begin, commit, rollback and savepoint requests are handled, and
            // distributed-transaction requests get error 3906, whereas SQL Server serves them.
            default: throw new SqlError(3906, $"Transaction request {type} is not supported.");
        }
        w.Done(0xFD, 0, 0, 0);
    }
}
