// Stand-in for SQL Server: the TDS protocol (pre-login, login, batches, RPC, transactions) over a TCP connection.
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStub;

public sealed class TdsConnection
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xd0, 0x00, 0x34 };
    static int sessions;
    readonly Stream net;
    readonly Engine engine;
    readonly Session session = new() { Id = Interlocked.Increment(ref sessions) + 50 };

    public TdsConnection(Stream net, Engine engine) { this.net = net; this.engine = engine; }

    public void Serve()
    {
        try
        {
            while (true)
            {
                var (type, status, payload) = ReadMessage();
                if (payload == null) break;
                Handle(type, (status & 0x08) != 0, payload);
            }
        }
        catch (IOException) { }
        catch (SocketException) { }
        finally { engine.Close(session); }
    }

    (byte, byte, byte[]) ReadMessage()
    {
        var ms = new MemoryStream();
        var header = new byte[8];
        byte type = 0, firstStatus = 0;
        bool first = true;
        while (true)
        {
            if (!ReadExact(header)) return (0, 0, null);
            int len = BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2));
            var body = new byte[len - 8];
            if (!ReadExact(body)) return (0, 0, null);
            if (first) { type = header[0]; firstStatus = header[1]; first = false; }
            ms.Write(body);
            if ((header[1] & 0x01) != 0) return (type, firstStatus, ms.ToArray());
        }
    }

    bool ReadExact(byte[] buf)
    {
        int got = 0;
        while (got < buf.Length)
        {
            int n = net.Read(buf, got, buf.Length - got);
            if (n <= 0) return false;
            got += n;
        }
        return true;
    }

    void Send(byte[] data)
    {
        // Replies always go out in packets of at most 8000 bytes, whatever packet size the client
        // asked for at login.
        const int max = 8000 - 8;
        int off = 0;
        do
        {
            int n = Math.Min(max, data.Length - off);
            var pkt = new byte[n + 8];
            pkt[0] = 0x04;
            pkt[1] = (byte)(off + n >= data.Length ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(pkt.AsSpan(2), (ushort)(n + 8));
            pkt[6] = 1;
            Buffer.BlockCopy(data, off, pkt, 8, n);
            net.Write(pkt);
            off += n;
        } while (off < data.Length);
        net.Flush();
    }

    void Handle(byte type, bool reset, byte[] p)
    {
        var w = new TokenWriter();
        switch (type)
        {
            case 0x12: Send(PreLogin()); return;
            // Any login is accepted because the login payload is never read, unlike SQL Server,
            // which checks the credentials.
            case 0x10: Send(Login()); return;
            case 0x06: w.Done(0xFD, 0x20, 0, 0); Send(w.ToArray()); return;
        }
        try
        {
            // Only the length of ALL_HEADERS is used, and its transaction descriptor is skipped,
            // unlike SQL Server.
            int hdr = (int)BinaryPrimitives.ReadUInt32LittleEndian(p); // ALL_HEADERS
            var r = new Reader(p, hdr);
            switch (type)
            {
                case 0x01: engine.Batch(session, Encoding.Unicode.GetString(p, hdr, p.Length - hdr), w, reset); break;
                case 0x03: Rpc(r, w, reset); break;
                case 0x0E: engine.TranRequest(session, r.U16(), w, reset); break;
                default: throw new SqlError(50000, $"TDS message type 0x{type:x2} is not supported by the SQL Server stand-in.");
            }
        }
        catch (Exception e)
        {
            var err = Engine.Map(e is AggregateException a ? a.InnerException : e);
            if (e is not SqlError && e is not Microsoft.Data.Sqlite.SqliteException) Console.Error.WriteLine(e);
            w.Error(err.Number, err.Message);
            w.Done(0xFD, 0x02, 0, 0);
        }
        w.EndOfMessage();
        Send(w.ToArray());
    }

    static byte[] PreLogin()
    {
        var ms = new MemoryStream();
        // options: VERSION(0) ENCRYPTION(1) INSTOPT(2) THREADID(3) MARS(4), then the data
        byte[][] data = { new byte[] { 0x0f, 0x00, 0x07, 0xd0, 0x00, 0x00 }, new byte[] { 0x02 }, new byte[] { 0x00 }, Array.Empty<byte>(), new byte[] { 0x00 } };
        int off = data.Length * 5 + 1;
        for (int i = 0; i < data.Length; i++)
        {
            ms.WriteByte((byte)i);
            ms.WriteByte((byte)(off >> 8)); ms.WriteByte((byte)off);
            ms.WriteByte((byte)(data[i].Length >> 8)); ms.WriteByte((byte)data[i].Length);
            off += data[i].Length;
        }
        ms.WriteByte(0xFF);
        foreach (var d in data) ms.Write(d);
        return ms.ToArray();
    }

    static byte[] Login()
    {
        var w = new TokenWriter();
        w.EnvString(1, "master", "master");
        w.EnvBytes(7, Collation, Array.Empty<byte>());
        w.EnvString(2, "us_english", "");
        // LOGINACK
        var ack = new TokenWriter();
        ack.B(1);
        ack.Raw(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        ack.BVarChar("Microsoft SQL Server");
        ack.Raw(new byte[] { 0x0f, 0x00, 0x07, 0xd0 });
        var body = ack.ToArray();
        w.B(0xAD); w.U16((ushort)body.Length); w.Raw(body);
        w.EnvString(4, "8000", "8000");
        w.Done(0xFD, 0, 0, 0);
        return w.ToArray();
    }

    void Rpc(Reader r, TokenWriter w, bool reset)
    {
        int nameLen = r.U16();
        string proc = null;
        if (nameLen == 0xFFFF)
        {
            int id = r.U16();
            // Procedures named by any id but sp_executesql's raise an error here, while SQL Server
            // also serves others such as sp_prepare and sp_execute.
            if (id != 10) throw new SqlError(50000, $"RPC procedure id {id} is not supported by the SQL Server stand-in (only sp_executesql).");
        }
        else proc = r.Chars(nameLen);
        r.U16(); // option flags
        var ps = new List<RpcParam>();
        while (!r.End)
        {
            var p = new RpcParam { Name = r.Chars(r.B()) };
            p.Output = (r.B() & 0x01) != 0;
            (p.Value, p.Type) = r.TypedValue();
            ps.Add(p);
        }
        engine.Rpc(session, proc, ps, w, reset);
    }

    /// <summary>Reads request payloads: little-endian numbers, UTF-16 text, typed RPC values.</summary>
    sealed class Reader
    {
        readonly byte[] b;
        int pos;
        public Reader(byte[] b, int pos) { this.b = b; this.pos = pos; }
        public bool End => pos >= b.Length;
        public byte B() => b[pos++];
        public int U16() { int v = BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(pos)); pos += 2; return v; }
        public uint U32() { uint v = BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan(pos)); pos += 4; return v; }
        public ulong U64() { ulong v = BinaryPrimitives.ReadUInt64LittleEndian(b.AsSpan(pos)); pos += 8; return v; }
        public byte[] Bytes(int n) { var r = b.AsSpan(pos, n).ToArray(); pos += n; return r; }
        public string Chars(int n) { var s = Encoding.Unicode.GetString(b, pos, n * 2); pos += n * 2; return s; }

        byte[] Plp()
        {
            ulong total = U64();
            if (total == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            while (true)
            {
                int n = (int)U32();
                if (n == 0) break;
                ms.Write(b, pos, n);
                pos += n;
            }
            return ms.ToArray();
        }

        /// <summary>TYPE_INFO then the value: (value for SQLite, type for an output parameter).</summary>
        public (object, Col) TypedValue()
        {
            byte type = B();
            switch (type)
            {
                case 0x26: // INTN
                    {
                        int max = B(), len = B();
                        var col = new Col { Kind = 'i', Size = max };
                        if (len == 0) return (null, col);
                        long v = len switch { 1 => b[pos], 2 => BinaryPrimitives.ReadInt16LittleEndian(b.AsSpan(pos)), 4 => BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(pos)), _ => BinaryPrimitives.ReadInt64LittleEndian(b.AsSpan(pos)) };
                        pos += len;
                        return (v, col);
                    }
                case 0x68: { B(); int len = B(); var col = new Col { Kind = 'b', Size = 1 }; if (len == 0) return (null, col); return (B() != 0 ? 1L : 0L, col); }
                case 0x6D:
                    {
                        int max = B(), len = B();
                        var col = new Col { Kind = 'f', Size = max };
                        if (len == 0) return (null, col);
                        double v = len == 4 ? BinaryPrimitives.ReadSingleLittleEndian(b.AsSpan(pos)) : BinaryPrimitives.ReadDoubleLittleEndian(b.AsSpan(pos));
                        pos += len;
                        return (v, col);
                    }
                case 0x6E: // MONEYN
                    {
                        B(); int len = B();
                        var col = new Col { Kind = 'd', Prec = 19, Scale = 4 };
                        if (len == 0) return (null, col);
                        long raw = len == 4 ? BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(pos)) : ((long)BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(pos)) << 32) | BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan(pos + 4));
                        pos += len;
                        // Money arrives as a double here, so values beyond double precision lose
                        // digits, where SQL Server keeps money exact.
                        return (raw / 10000.0, col);
                    }
                case 0x6A: case 0x6C:
                    {
                        B(); byte prec = B(), scale = B();
                        int len = B();
                        var col = new Col { Kind = 'd', Prec = prec, Scale = scale };
                        if (len == 0) return (null, col);
                        bool positive = B() == 1;
                        var mag = new BigInteger(Bytes(len - 1), isUnsigned: true, isBigEndian: false);
                        decimal v = (decimal)mag / (decimal)BigInteger.Pow(10, scale);
                        // Decimal parameters are likewise turned into doubles, so digits past
                        // double precision are lost, unlike SQL Server.
                        return ((double)(positive ? v : -v), col);
                    }
                case 0x6F:
                    {
                        B(); int len = B();
                        var col = new Col { Kind = 't', Size = 8 };
                        if (len == 0) return (null, col);
                        DateTime d;
                        if (len == 4) { int days = BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(pos)); int mins = BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(pos + 2)); d = new DateTime(1900, 1, 1).AddDays(days).AddMinutes(mins); }
                        else { int days = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(pos)); uint ticks = BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan(pos + 4)); d = new DateTime(1900, 1, 1).AddDays(days).AddTicks((long)Math.Round(ticks * (10_000_000 / 300.0))); }
                        pos += len;
                        return (Dates.Format(d), col);
                    }
                case 0x28: // DATEN
                    {
                        int len = B();
                        var col = new Col { Kind = 't', Size = 8 };
                        if (len == 0) return (null, col);
                        int days = b[pos] | b[pos + 1] << 8 | b[pos + 2] << 16;
                        pos += 3;
                        return (Dates.Format(DateTime.MinValue.AddDays(days)), col);
                    }
                case 0x2A: case 0x29: case 0x2B: // DATETIME2N, TIMEN, DATETIMEOFFSETN
                    {
                        int scale = B(), len = B();
                        var col = type == 0x29 ? new Col { Kind = 's', Size = 4000 } : new Col { Kind = 't', Size = 8 };
                        if (len == 0) return (null, col);
                        int tlen = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                        ulong t = 0;
                        for (int i = 0; i < tlen; i++) t |= (ulong)b[pos + i] << (8 * i);
                        long ticks = (long)t * (long)Math.Pow(10, 7 - scale);
                        int start = pos;
                        pos += len;
                        if (type == 0x29) return (new DateTime(ticks).ToString("HH:mm:ss.fffffff"), col);
                        int days = b[start + tlen] | b[start + tlen + 1] << 8 | b[start + tlen + 2] << 16;
                        // For datetimeoffset the offset bytes are skipped, so the value is kept
                        // without its offset, unlike SQL Server.
                        return (Dates.Format(DateTime.MinValue.AddDays(days).AddTicks(ticks)), col);
                    }
                case 0x24: // GUID
                    {
                        B(); int len = B();
                        var col = new Col { Kind = 's', Size = 4000 };
                        if (len == 0) return (null, col);
                        return (new Guid(Bytes(16)).ToString().ToUpperInvariant(), col);
                    }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF:
                    {
                        int max = U16();
                        Bytes(5);
                        var col = new Col { Kind = 's', Size = 4000 };
                        byte[] data;
                        if (max == 0xFFFF) data = Plp();
                        else { int len = U16(); data = len == 0xFFFF ? null : Bytes(len); }
                        if (data == null) return (null, col);
                        return (type is 0xE7 or 0xEF ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data), col);
                    }
                case 0x63: case 0x23: // NTEXT, TEXT
                    {
                        U32();
                        Bytes(5);
                        int len = (int)U32();
                        var col = new Col { Kind = 's', Size = 4000 };
                        if (len == -1) return (null, col);
                        var data = Bytes(len);
                        return (type == 0x63 ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data), col);
                    }
                case 0xA5: case 0xAD:
                    {
                        int max = U16();
                        var col = new Col { Kind = 'x', Size = 8000 };
                        if (max == 0xFFFF) return (Plp(), col);
                        int len = U16();
                        return (len == 0xFFFF ? null : Bytes(len), col);
                    }
                case 0x22: // IMAGE
                    {
                        U32();
                        int len = (int)U32();
                        return (len == -1 ? null : Bytes(len), new Col { Kind = 'x', Size = 8000 });
                    }
                default:
                    throw new SqlError(50000, $"Parameter type 0x{type:x2} is not supported by the SQL Server stand-in.");
            }
        }
    }
}

/// <summary>Builds the reply's token stream.</summary>
public sealed class TokenWriter : ISink
{
    readonly MemoryStream ms = new();
    int lastDone = -1;

    public byte[] ToArray() => ms.ToArray();
    public void B(byte v) => ms.WriteByte(v);
    public void Raw(byte[] v) => ms.Write(v);
    public void U16(ushort v) { Span<byte> s = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(s, v); ms.Write(s); }
    public void U32(uint v) { Span<byte> s = stackalloc byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(s, v); ms.Write(s); }
    public void U64(ulong v) { Span<byte> s = stackalloc byte[8]; BinaryPrimitives.WriteUInt64LittleEndian(s, v); ms.Write(s); }
    public void BVarChar(string s) { B((byte)s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { U16((ushort)s.Length); Raw(Encoding.Unicode.GetBytes(s)); }

    public void EnvString(byte type, string nv, string ov)
    {
        var body = new TokenWriter();
        body.B(type); body.BVarChar(nv); body.BVarChar(ov);
        Env(body.ToArray());
    }

    public void EnvBytes(byte type, byte[] nv, byte[] ov)
    {
        var body = new TokenWriter();
        body.B(type); body.B((byte)nv.Length); body.Raw(nv); body.B((byte)ov.Length); body.Raw(ov);
        Env(body.ToArray());
    }

    void Env(byte[] body) { B(0xE3); U16((ushort)body.Length); Raw(body); }

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue) => EnvBytes(type, newValue, oldValue);

    public void Done(byte token, ushort status, ushort curCmd, long rows)
    {
        B(token);
        lastDone = (int)ms.Position;
        U16(status); U16(curCmd); U64((ulong)rows);
    }

    public void Done(bool withCount, long rows, ushort curCmd, bool inProc) =>
        Done(inProc ? (byte)0xFF : (byte)0xFD, (ushort)(0x01 | (withCount ? 0x10 : 0)), curCmd, rows);

    public void ReturnStatus(int value) { B(0x79); U32((uint)value); }
    public void DoneProc() => Done(0xFE, 0x01, 0xE0, 0);

    /// <summary>Clears the MORE bit of the last DONE, or adds a final DONE.</summary>
    public void EndOfMessage()
    {
        if (lastDone >= 0 && lastDone + 12 == ms.Position)
        {
            var buf = ms.GetBuffer();
            buf[lastDone] &= 0xFE;
        }
        else Done(0xFD, 0, 0, 0);
    }

    public void Error(int number, string message)
    {
        var body = new TokenWriter();
        // Severity is always 16, state and line always 1, and the server name fixed, where SQL
        // Server reports the real ones.
        body.U32((uint)number); body.B(1); body.B(16);
        body.UsVarChar(message); body.BVarChar("localhost"); body.BVarChar(""); body.U32(1);
        var bytes = body.ToArray();
        B(0xAA); U16((ushort)bytes.Length); Raw(bytes);
    }

    public void Result(List<Col> cols, List<object[]> rows)
    {
        B(0x81);
        U16((ushort)cols.Count);
        foreach (var c in cols)
        {
            U32(0); U16(0x09);
            TypeInfo(c);
            BVarChar(c.Name ?? "");
        }
        foreach (var row in rows)
        {
            B(0xD1);
            for (int i = 0; i < cols.Count; i++) Value(cols[i], row[i]);
        }
    }

    public void ReturnValue(string name, Col type, object value)
    {
        B(0xAC);
        U16(0);
        BVarChar(name.StartsWith('@') ? name : "@" + name);
        B(0x01);
        U32(0); U16(0x09);
        if (type.Kind == 'd' && type.Prec == 0) type.Prec = 38;
        TypeInfo(type);
        object clr = value;
        // An output value that fails to convert is sent as null here, where SQL Server raises a
        // conversion error.
        try
        {
            clr = value == null ? null : type.Kind switch
            {
                'i' => Functions.ToNum(value) is var n ? (long)n : 0L,
                'b' => Functions.ToNum(value) != 0,
                'd' => Math.Round((decimal)Functions.ToNum(value), type.Scale),
                'f' => Functions.ToNum(value),
                't' => Dates.Get(value),
                'x' => value as byte[] ?? Encoding.UTF8.GetBytes(Functions.Str(value)),
                _ => Functions.Str(value),
            };
        }
        catch (SqlError) { clr = null; }
        Value(type, clr);
    }

    static int DecLen(int prec) => prec <= 9 ? 5 : prec <= 19 ? 9 : prec <= 28 ? 13 : 17;

    void TypeInfo(Col c)
    {
        switch (c.Kind)
        {
            case 'i': B(0x26); B((byte)c.Size); break;
            case 'b': B(0x68); B(1); break;
            case 'f': B(0x6D); B((byte)c.Size); break;
            // Every date and time column goes back as datetime, rounded to 1/300 second, where SQL
            // Server would send date or datetime2 at full precision.
            case 't': B(0x6F); B(8); break;
            case 'd': B(0x6A); B((byte)DecLen(c.Prec)); B(c.Prec); B(c.Scale); break;
            case 'x': B(0xA5); U16(c.Size < 0 ? (ushort)0xFFFF : (ushort)8000); break;
            default: B(0xE7); U16(c.Size < 0 ? (ushort)0xFFFF : (ushort)8000); Raw(new byte[] { 0x09, 0x04, 0xd0, 0x00, 0x34 }); break;
        }
    }

    void Value(Col c, object v)
    {
        switch (c.Kind)
        {
            case 'i':
                if (v == null) { B(0); break; }
                long l = Convert.ToInt64(v);
                B((byte)c.Size);
                if (c.Size == 1) B((byte)l); else if (c.Size == 2) U16((ushort)(short)l); else if (c.Size == 4) U32((uint)(int)l); else U64((ulong)l);
                break;
            case 'b':
                if (v == null) { B(0); break; }
                B(1); B((bool)v ? (byte)1 : (byte)0);
                break;
            case 'f':
                if (v == null) { B(0); break; }
                B((byte)c.Size);
                if (c.Size == 4) { Span<byte> s = stackalloc byte[4]; BinaryPrimitives.WriteSingleLittleEndian(s, (float)(double)v); ms.Write(s); }
                else { Span<byte> s = stackalloc byte[8]; BinaryPrimitives.WriteDoubleLittleEndian(s, (double)v); ms.Write(s); }
                break;
            case 't':
                {
                    if (v == null) { B(0); break; }
                    var d = (DateTime)v;
                    var baseDate = new DateTime(1900, 1, 1);
                    int days = (int)Math.Floor((d - baseDate).TotalDays);
                    long ticks = (long)Math.Round((d - baseDate.AddDays(days)).Ticks / (10_000_000 / 300.0));
                    if (ticks >= 300L * 86400) { days++; ticks = 0; }
                    B(8); U32((uint)days); U32((uint)ticks);
                    break;
                }
            case 'd':
                {
                    if (v == null) { B(0); break; }
                    decimal d = (decimal)v;
                    int len = DecLen(c.Prec);
                    var mag = BigInteger.Parse(Math.Abs(d).ToString("F" + c.Scale, System.Globalization.CultureInfo.InvariantCulture).Replace(".", ""));
                    var bytes = mag.ToByteArray(isUnsigned: true, isBigEndian: false);
                    B((byte)len); B(d < 0 ? (byte)0 : (byte)1);
                    for (int i = 0; i < len - 1; i++) B(i < bytes.Length ? bytes[i] : (byte)0);
                    break;
                }
            case 'x':
                Bytes(c, (byte[])v);
                break;
            default:
                Bytes(c, v == null ? null : Encoding.Unicode.GetBytes((string)v));
                break;
        }
    }

    void Bytes(Col c, byte[] data)
    {
        if (c.Size >= 0)
        {
            if (data == null) { U16(0xFFFF); return; }
            U16((ushort)data.Length); Raw(data);
            return;
        }
        if (data == null) { U64(ulong.MaxValue); return; }
        U64((ulong)data.Length);
        if (data.Length > 0) { U32((uint)data.Length); Raw(data); }
        U32(0);
    }
}
