// Stand-in for SQL Server, used because no SQL Server can run on these machines.
// TDS 7.4 plumbing (MS-TDS): packets, a little-endian reader/writer, token writers, and data types.
using System.Buffers.Binary;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// Reads whole messages from, and writes whole messages as packets to, one client stream.
sealed class TdsChannel(Stream stream)
{
    public int PacketSize = 4096;
    byte packetId;

    async Task<bool> Fill(byte[] buf)
    {
        for (int got = 0; got < buf.Length;)
        {
            int n = await stream.ReadAsync(buf.AsMemory(got));
            if (n == 0) return false;
            got += n;
        }
        return true;
    }

    /// One message (all its packets): type, status bits of all its packets OR-ed, body. Null at end of stream.
    public async Task<(byte Type, byte Status, byte[] Body)?> Read()
    {
        var body = new MemoryStream();
        var header = new byte[8];
        byte type = 0, status = 0;
        for (bool first = true; ; first = false)
        {
            if (!await Fill(header)) return null;
            var data = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            if (!await Fill(data)) return null;
            if (first) type = header[0];
            status |= header[1];
            body.Write(data);
            if ((header[1] & 0x01) != 0) return (type, status, body.ToArray());
        }
    }

    /// Sends a message, split into packets of the negotiated size.
    public async Task Send(byte[] payload, byte type = 4)
    {
        int max = PacketSize - 8, off = 0;
        do
        {
            int n = Math.Min(max, payload.Length - off);
            var packet = new byte[n + 8];
            packet[0] = type;
            packet[1] = (byte)(off + n == payload.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)(n + 8));
            // The session id is always 51, whatever the connection, where SQL Server puts each
            // session's own id here.
            packet[5] = 51; // SPID
            packet[6] = ++packetId;
            Buffer.BlockCopy(payload, off, packet, 8, n);
            await stream.WriteAsync(packet);
            off += n;
        } while (off < payload.Length);
        await stream.FlushAsync();
    }
}

sealed class TdsReader(byte[] data, int offset = 0) : BinaryReader(new MemoryStream(data) { Position = offset })
{
    public bool More => BaseStream.Position < BaseStream.Length;
    public byte Peek() => data[BaseStream.Position];
    public string Chars(int n) => Encoding.Unicode.GetString(ReadBytes(n * 2));
    public string BVarChar() => Chars(ReadByte());
    public string UsVarChar() => Chars(ReadUInt16());
    /// Skips ALL_HEADERS at the start of SQLBatch, RPC and transaction manager requests.
    public void SkipAllHeaders() => BaseStream.Position += BitConverter.ToInt32(data, (int)BaseStream.Position);
}

sealed class TdsWriter() : BinaryWriter(new MemoryStream())
{
    public byte[] ToArray() => ((MemoryStream)BaseStream).ToArray();
    public void U8(int v) => Write((byte)v);
    public void U16(int v) => Write((ushort)v);
    public void BVarChar(string s) { U8(s.Length); Write(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { U16(s.Length); Write(Encoding.Unicode.GetBytes(s)); }
    public void BVarByte(byte[] b) { U8(b.Length); Write(b); }

    /// A token whose body is preceded by its length as USHORT.
    public void Sized(byte token, Action<TdsWriter> body)
    {
        var w = new TdsWriter();
        body(w);
        var bytes = w.ToArray();
        U8(token); U16(bytes.Length); Write(bytes);
    }

    public void EnvChange(byte type, string newValue, string oldValue) =>
        Sized(0xE3, w => { w.U8(type); w.BVarChar(newValue); w.BVarChar(oldValue); });
    public void EnvChange(byte type, byte[] newValue, byte[] oldValue) =>
        Sized(0xE3, w => { w.U8(type); w.BVarByte(newValue); w.BVarByte(oldValue); });

    public const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
    /// DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).
    public void Done(byte token, int status, int curCmd, long rows) { U8(token); U16(status); U16(curCmd); Write(rows); }

    public void Error(int number, byte cls, string message, string server, string proc) => Sized(0xAA, w =>
    {
        w.Write(number); w.U8(1); w.U8(cls); w.UsVarChar(message); w.BVarChar(server); w.BVarChar(proc ?? ""); w.Write(1);
    });

    /// COLMETADATA, ROW tokens, then DONEINPROC/DONE with the row count.
    public void ResultSet(string[] names, TdsType[] types, List<object[]> rows, byte doneToken)
    {
        U8(0x81); U16(names.Length);
        for (int i = 0; i < names.Length; i++)
        {
            // Every column is marked nullable, whatever its PostgreSQL definition, where SQL
            // Server reports each column's real nullability.
            Write(0); U16(0x0001); // user type; flags: nullable
            types[i].WriteInfo(this);
            BVarChar(names[i]);
        }
        foreach (var row in rows)
        {
            U8(0xD1);
            for (int i = 0; i < row.Length; i++) types[i].WriteValue(this, row[i]);
        }
        Done(doneToken, DoneMore | DoneCount, 0xC1, rows.Count);
    }
}

/// A TDS data type (TYPE_INFO) that can read and write values as .NET objects.
sealed class TdsType
{
    public const byte Null = 0x1F, Int1 = 0x30, Bit = 0x32, Int2 = 0x34, Int4 = 0x38, DateTime4 = 0x3A, Flt4 = 0x3B,
        Money = 0x3C, DateTime = 0x3D, Flt8 = 0x3E, Money4 = 0x7A, Int8 = 0x7F, Guid = 0x24, IntN = 0x26, DateN = 0x28,
        BitN = 0x68, DecimalN = 0x6A, NumericN = 0x6C, FltN = 0x6D, MoneyN = 0x6E, DateTimeN = 0x6F,
        Image = 0x22, Text = 0x23, NText = 0x63, BigVarBinary = 0xA5, BigVarChar = 0xA7, BigBinary = 0xAD,
        BigChar = 0xAF, NVarChar = 0xE7, NChar = 0xEF, Xml = 0xF1;

    /// SQL_Latin1_General_CP1_CI_AS: LCID 1033, code page 1252.
    public static readonly byte[] DefaultCollation = [0x09, 0x04, 0xD0, 0x00, 0x34];

    public byte Code;
    public int MaxLen;
    public byte Precision, Scale;
    public byte[] Collation;

    /// <summary>
    /// Character types always get this one fixed collation, where SQL Server reports each column's
    /// or database's own.
    /// </summary>
    public static TdsType Of(byte code, int maxLen, byte scale = 0) => new()
    {
        Code = code, MaxLen = maxLen, Precision = 38, Scale = scale,
        Collation = code is BigVarChar or BigChar or NVarChar or NChar or Text or NText ? DefaultCollation : null,
    };

    bool IsPlp => Code == Xml || (MaxLen == 0xFFFF && Code is BigVarChar or BigChar or NVarChar or NChar or BigVarBinary or BigBinary);
    bool IsUnicode => Code is NVarChar or NChar or NText or Xml;
    bool IsAnsi => Code is BigVarChar or BigChar or Text;

    static int FixedLength(byte code) => code switch
    {
        Null => 0, Int1 or Bit => 1, Int2 => 2, Int4 or DateTime4 or Flt4 or Money4 => 4,
        Money or DateTime or Flt8 or Int8 => 8, _ => -1,
    };

    Encoding AnsiEncoding
    {
        get
        {
            int lcid = Collation[0] | Collation[1] << 8 | (Collation[2] & 0x0F) << 16;
            try { return Encoding.GetEncoding(CultureInfo.GetCultureInfo(lcid).TextInfo.ANSICodePage); }
            catch (Exception) { return Encoding.GetEncoding(1252); }
        }
    }

    public static TdsType ReadInfo(TdsReader r)
    {
        var t = new TdsType { Code = r.ReadByte() };
        t.MaxLen = FixedLength(t.Code);
        switch (t.Code)
        {
            case Guid or IntN or BitN or FltN or MoneyN or DateTimeN: t.MaxLen = r.ReadByte(); break;
            case DecimalN or NumericN: t.MaxLen = r.ReadByte(); t.Precision = r.ReadByte(); t.Scale = r.ReadByte(); break;
            case DateN: t.MaxLen = 3; break;
            case BigVarBinary or BigBinary: t.MaxLen = r.ReadUInt16(); break;
            case BigVarChar or BigChar or NVarChar or NChar: t.MaxLen = r.ReadUInt16(); t.Collation = r.ReadBytes(5); break;
            case Text or NText: t.MaxLen = r.ReadInt32(); t.Collation = r.ReadBytes(5); break;
            case Image: t.MaxLen = r.ReadInt32(); break;
            case Xml:
                if (r.ReadByte() != 0) { r.BVarChar(); r.BVarChar(); r.UsVarChar(); }
                break;
            default:
                // Types not handled above end here, among them time, datetime2, datetimeoffset,
                // sql_variant and table-valued parameters, all of which SQL Server accepts.
                if (t.MaxLen < 0) throw new NotSupportedException($"TDS data type 0x{t.Code:X2} is not supported by the SQL Server stand-in");
                break;
        }
        return t;
    }

    /// The type to answer with for an output parameter that was sent with this type.
    public TdsType ForOutput() => Code switch
    {
        Int1 or Int2 or Int4 or Int8 => Of(IntN, MaxLen),
        Bit => Of(BitN, 1),
        Flt4 or Flt8 => Of(FltN, MaxLen),
        Money or Money4 => Of(MoneyN, MaxLen),
        DateTime or DateTime4 => Of(DateTimeN, MaxLen),
        Text => Of(BigVarChar, 0xFFFF),
        NText or Null => Of(NVarChar, 0xFFFF),
        Image => Of(BigVarBinary, 0xFFFF),
        _ => this,
    };

    public object ReadValue(TdsReader r)
    {
        byte[] bytes;
        if (IsPlp)
        {
            if (r.ReadUInt64() == ulong.MaxValue) return DBNull.Value;
            var ms = new MemoryStream();
            for (int n; (n = r.ReadInt32()) != 0;) ms.Write(r.ReadBytes(n));
            bytes = ms.ToArray();
        }
        else if (Code is Text or NText or Image)
        {
            int n = r.ReadInt32();
            if (n == -1) return DBNull.Value;
            bytes = r.ReadBytes(n);
        }
        else if (Code is BigVarChar or BigChar or NVarChar or NChar or BigVarBinary or BigBinary)
        {
            int n = r.ReadUInt16();
            if (n == 0xFFFF) return DBNull.Value;
            bytes = r.ReadBytes(n);
        }
        else
        {
            int n = FixedLength(Code) >= 0 ? FixedLength(Code) : r.ReadByte();
            if (n == 0) return DBNull.Value;
            return ReadScalar(r.ReadBytes(n));
        }
        if (IsUnicode) return Encoding.Unicode.GetString(bytes).TrimStart('\uFEFF');
        if (IsAnsi) return AnsiEncoding.GetString(bytes);
        return bytes;
    }

    static readonly System.DateTime Epoch1900 = new(1900, 1, 1);

    object ReadScalar(byte[] b)
    {
        var s = b.AsSpan();
        switch (Code)
        {
            case Int1 or Int2 or Int4 or Int8 or IntN:
                return b.Length switch { 1 => b[0], 2 => BitConverter.ToInt16(s), 4 => BitConverter.ToInt32(s), _ => (object)BitConverter.ToInt64(s) };
            case Bit or BitN: return b[0] != 0;
            case Flt4 or Flt8 or FltN: return b.Length == 4 ? BitConverter.ToSingle(s) : BitConverter.ToDouble(s);
            case Money or Money4 or MoneyN:
                return (b.Length == 4 ? BitConverter.ToInt32(s) : (long)BitConverter.ToInt32(s) << 32 | BitConverter.ToUInt32(s[4..])) / 10000m;
            case DateTime or DateTime4 or DateTimeN:
                return b.Length == 4
                    ? Epoch1900.AddDays(BitConverter.ToUInt16(s)).AddMinutes(BitConverter.ToUInt16(s[2..]))
                    : Epoch1900.AddDays(BitConverter.ToInt32(s)).AddTicks((long)Math.Round(BitConverter.ToUInt32(s[4..]) * 1e7 / 300));
            case DateN: return System.DateTime.MinValue.AddDays(b[0] | b[1] << 8 | b[2] << 16);
            case Guid: return new System.Guid(b);
            case DecimalN or NumericN:
                var mag = new BigInteger(s[1..], isUnsigned: true);
                // The unscaled value must fit in 96 bits, as a .NET decimal requires, so anything
                // above about 7.9 × 10^28 overflows, though SQL Server's decimal holds 38 digits.
                if (mag.GetByteCount(isUnsigned: true) > 12) throw new OverflowException("decimal value too large");
                var m = new byte[12];
                mag.TryWriteBytes(m, out _, isUnsigned: true);
                return new decimal(BitConverter.ToInt32(m, 0), BitConverter.ToInt32(m, 4), BitConverter.ToInt32(m, 8), b[0] == 0, Scale);
        }
        throw new NotSupportedException($"TDS data type 0x{Code:X2}");
    }

    public void WriteInfo(TdsWriter w)
    {
        w.U8(Code);
        switch (Code)
        {
            case Guid or IntN or BitN or FltN or MoneyN or DateTimeN: w.U8(MaxLen); break;
            case DecimalN or NumericN: w.U8(17); w.U8(Precision); w.U8(Scale); break;
            case BigVarBinary or BigBinary: w.U16(MaxLen); break;
            case BigVarChar or BigChar or NVarChar or NChar: w.U16(MaxLen); w.Write(Collation); break;
            case Xml: w.U8(0); break;
        }
    }

    public void WriteValue(TdsWriter w, object v)
    {
        bool isNull = v is null or DBNull;
        if (Code is BigVarChar or BigChar or NVarChar or NChar or BigVarBinary or BigBinary or Xml)
        {
            byte[] bytes = isNull ? null
                : IsUnicode ? Encoding.Unicode.GetBytes(Values.ToStr(v))
                : IsAnsi ? AnsiEncoding.GetBytes(Values.ToStr(v))
                : v as byte[] ?? Encoding.UTF8.GetBytes(Values.ToStr(v));
            if (IsPlp)
            {
                if (bytes == null) { w.Write(ulong.MaxValue); return; }
                w.Write((ulong)bytes.Length);
                if (bytes.Length > 0) { w.Write(bytes.Length); w.Write(bytes); }
                w.Write(0);
            }
            else if (bytes == null) w.U16(0xFFFF);
            else
            {
                int n = Math.Min(bytes.Length, MaxLen);
                w.U16(n); w.Write(bytes, 0, n);
            }
            return;
        }
        if (isNull) { w.U8(0); return; }
        switch (Code)
        {
            case IntN:
                long l = Convert.ToInt64(v, CultureInfo.InvariantCulture);
                w.U8(MaxLen);
                if (MaxLen == 1) w.U8((byte)l); else if (MaxLen == 2) w.Write((short)l); else if (MaxLen == 4) w.Write((int)l); else w.Write(l);
                break;
            case BitN: w.U8(1); w.U8(Convert.ToBoolean(v, CultureInfo.InvariantCulture) ? 1 : 0); break;
            case FltN:
                w.U8(MaxLen);
                if (MaxLen == 4) w.Write(Convert.ToSingle(v, CultureInfo.InvariantCulture)); else w.Write(Convert.ToDouble(v, CultureInfo.InvariantCulture));
                break;
            case MoneyN:
                long money = (long)Math.Round(Convert.ToDecimal(v, CultureInfo.InvariantCulture) * 10000m);
                w.U8(MaxLen);
                if (MaxLen == 4) w.Write((int)money); else { w.Write((int)(money >> 32)); w.Write((uint)money); }
                break;
            case DateTimeN:
                var dt = Values.ToDateTime(v);
                long ticks = (long)Math.Round(dt.TimeOfDay.Ticks * 300 / 1e7);
                int days = (dt.Date - Epoch1900).Days;
                if (ticks >= 300L * 86400) { days++; ticks = 0; }
                if (MaxLen == 4) { w.U8(4); w.Write((ushort)days); w.Write((ushort)Math.Round(dt.TimeOfDay.TotalMinutes)); }
                else { w.U8(8); w.Write(days); w.Write((uint)ticks); }
                break;
            case DateN:
                int d = (Values.ToDateTime(v).Date - System.DateTime.MinValue).Days;
                w.U8(3); w.U8(d); w.U8(d >> 8); w.U8(d >> 16);
                break;
            case Guid: w.U8(16); w.Write(Values.ToGuid(v).ToByteArray()); break;
            case DecimalN or NumericN:
                decimal dec = Math.Round(Convert.ToDecimal(v, CultureInfo.InvariantCulture), Scale);
                int[] bits = decimal.GetBits(dec);
                var mag = (new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64)
                    * BigInteger.Pow(10, Scale - ((bits[3] >> 16) & 0xFF));
                var m = new byte[16];
                mag.TryWriteBytes(m, out _, isUnsigned: true);
                w.U8(17); w.U8(bits[3] < 0 ? 0 : 1); w.Write(m);
                break;
            default: throw new NotSupportedException($"TDS data type 0x{Code:X2}");
        }
    }

    /// The column type for a PostgreSQL result column, from its .NET type (and PG type name for xml).
    public static TdsType ForColumn(Type t, string pgType, IEnumerable<object> values)
    {
        if (t == typeof(short)) return Of(IntN, 2);
        if (t == typeof(int)) return Of(IntN, 4);
        if (t == typeof(long)) return Of(IntN, 8);
        if (t == typeof(bool)) return Of(BitN, 1);
        if (t == typeof(System.Guid)) return Of(Guid, 16);
        // Date and time columns all go out as 8-byte datetime, rounded to steps of 1/300 second;
        // the date, datetime2 and datetimeoffset types that SQL Server has are never sent.
        if (t == typeof(System.DateTime) || t == typeof(DateTimeOffset) || t == typeof(DateOnly)) return Of(DateTimeN, 8);
        if (t == typeof(float)) return Of(FltN, 4);
        if (t == typeof(double)) return Of(FltN, 8);
        if (t == typeof(byte[])) return Of(BigVarBinary, 0xFFFF);
        if (t == typeof(decimal))
        {
            // Precision is always 38, and the scale is the largest among the returned values, or 0
            // when there are none; for example, values 1.5 and 2.250 give scale 3. SQL Server
            // reports the declared precision and scale.
            byte scale = values.OfType<decimal>().Select(d => (byte)((decimal.GetBits(d)[3] >> 16) & 0xFF)).DefaultIfEmpty().Max();
            return Of(DecimalN, 17, scale);
        }
        // Every other column, text and varchar included, goes out as nvarchar(max) built from the
        // value's string form, never as the sized varchar or nvarchar that SQL Server reports for
        // declared lengths.
        return pgType == "xml" ? Of(Xml, 0xFFFF) : Of(NVarChar, 0xFFFF);
    }
}

/// Conversions of values coming from PostgreSQL (or from the client) to what a TDS type needs.
static class Values
{
    public static string ToStr(object v) => v switch
    {
        string s => s,
        bool b => b ? "1" : "0",
        System.DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        byte[] b => Convert.ToHexString(b),
        _ => v.ToString(),
    };

    public static DateTime ToDateTime(object v) => v switch
    {
        DateTime d => d.Kind == DateTimeKind.Utc ? d.ToLocalTime() : d,
        DateTimeOffset o => o.LocalDateTime,
        DateOnly d => d.ToDateTime(TimeOnly.MinValue),
        _ => DateTime.Parse(ToStr(v), CultureInfo.InvariantCulture),
    };

    public static Guid ToGuid(object v) => v is Guid g ? g : Guid.Parse(ToStr(v));
}
