// Stand-in for Microsoft SQL Server (see Program.cs): one client connection, in TDS 7.4.
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

class TdsSession
{
    const byte SQLBATCH = 0x01, RPC = 0x03, REPLY = 0x04, ATTENTION = 0x06, LOGIN7 = 0x10, PRELOGIN = 0x12;
    const int PacketSize = 4096;
    readonly Stream stream;

    public TdsSession(Stream stream) => this.stream = stream;

    public void Run()
    {
        try
        {
            while (ReadMessage() is var (type, data) && data != null)
            {
                var w = new TokenWriter();
                switch (type)
                {
                    case PRELOGIN:
                        // VERSION, ENCRYPTION = ENCRYPT_NOT_SUP, INSTOPT, MARS off.
                        w.Bytes(0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF,
                                16, 0, 0, 0, 0, 0, 2, 0, 0);
                        break;
                    case LOGIN7:
                        w.EnvChange(1, Encoding.Unicode.GetBytes("FarmaDati"), true);
                        w.EnvChange(7, TokenWriter.Collation, false);
                        w.EnvChange(4, Encoding.Unicode.GetBytes(PacketSize.ToString()), true);
                        w.LoginAck();
                        w.Done(TokenWriter.DONE, 0, 0);
                        break;
                    case SQLBATCH:
                        int start = SkipHeaders(data);
                        Program.Execute(Encoding.Unicode.GetString(data, start, data.Length - start), new(), w, false);
                        break;
                    case RPC:
                        var (sql, parameters) = ReadRpc(data);
                        Program.Execute(sql, parameters, w, true);
                        break;
                    case ATTENTION:
                        w.Done(TokenWriter.DONE, 0x20, 0);
                        break;
                    default:
                        w.Error(50000, "Request type " + type + " not supported by the stand-in");
                        w.Done(TokenWriter.DONE, TokenWriter.ERROR, 0);
                        break;
                }
                Send(w.ToArray());
            }
        }
        catch (IOException) { }
        finally { stream.Dispose(); }
    }

    (byte, byte[]) ReadMessage()
    {
        var message = new MemoryStream();
        byte[] header = new byte[8];
        while (true)
        {
            if (!ReadExact(header))
                return (0, null);
            byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
            if (!ReadExact(body))
                return (0, null);
            message.Write(body);
            if ((header[1] & 1) != 0)
                return (header[0], message.ToArray());
        }
    }

    bool ReadExact(byte[] buffer)
    {
        for (int read = 0, n; read < buffer.Length; read += n)
            if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0)
                return false;
        return true;
    }

    void Send(byte[] data)
    {
        int offset = 0;
        byte packet = 1;
        do
        {
            int len = Math.Min(PacketSize - 8, data.Length - offset);
            bool last = offset + len == data.Length;
            stream.Write([REPLY, (byte)(last ? 1 : 0), (byte)((len + 8) >> 8), (byte)(len + 8), 0, 0, packet++, 0]);
            stream.Write(data, offset, len);
            offset += len;
        } while (offset < data.Length);
        stream.Flush();
    }

    static int SkipHeaders(byte[] data) => BitConverter.ToInt32(data, 0);

    /// <summary>An RPC call: sp_executesql's statement and its parameters, or a procedure's name.</summary>
    static (string, List<(string, object)>) ReadRpc(byte[] data)
    {
        var r = new BinaryReader(new MemoryStream(data));
        r.BaseStream.Position = SkipHeaders(data);
        ushort nameLength = r.ReadUInt16();
        string procedure = nameLength == 0xFFFF ? "#" + r.ReadUInt16() : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
        r.ReadUInt16();
        var values = new List<(string, object)>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
            r.ReadByte();
            values.Add((name, ReadValue(r)));
        }
        if (procedure != "#10" && !procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            return ("EXEC " + procedure, values);
        return ((string)values[0].Item2, values.Skip(2).ToList());
    }

    /// <summary>A parameter's TYPE_INFO and value, for the types SqlClient sends.</summary>
    static object ReadValue(BinaryReader r)
    {
        byte type = r.ReadByte();
        switch (type)
        {
            case 0x26: // INTN
            case 0x68: // BITN
            case 0x6D: // FLTN
            case 0x6F: // DATETIMN
                r.ReadByte();
                byte len = r.ReadByte();
                if (len == 0)
                    return null;
                byte[] b = r.ReadBytes(len);
                return type switch
                {
                    0x26 => len switch { 1 => b[0], 2 => BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) },
                    0x68 => b[0] != 0,
                    0x6D => len == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b),
                    _ => len == 4
                        ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2))
                        : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b)).AddTicks(BitConverter.ToUInt32(b, 4) * TimeSpan.TicksPerSecond / 300),
                };
            case 0xE7: // NVARCHAR
            case 0xA7: // VARCHAR
            case 0xA5: // VARBINARY
                ushort max = r.ReadUInt16();
                if (type != 0xA5)
                    r.ReadBytes(5);
                byte[] bytes = max == 0xFFFF ? ReadPlp(r) : ReadShort(r);
                if (bytes == null || type == 0xA5)
                    return bytes;
                return type == 0xE7 ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
            default:
                throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " not supported by the stand-in");
        }
    }

    static byte[] ReadShort(BinaryReader r)
    {
        ushort len = r.ReadUInt16();
        return len == 0xFFFF ? null : r.ReadBytes(len);
    }

    static byte[] ReadPlp(BinaryReader r)
    {
        if (r.ReadUInt64() == ulong.MaxValue)
            return null;
        var bytes = new MemoryStream();
        for (uint chunk; (chunk = r.ReadUInt32()) != 0;)
            bytes.Write(r.ReadBytes((int)chunk));
        return bytes.ToArray();
    }
}

/// <summary>The server's tokens, written in order into one reply.</summary>
class TokenWriter
{
    public const byte DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
    public const ushort MORE = 0x01, ERROR = 0x02, COUNT = 0x10;
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    readonly MemoryStream buffer = new();
    readonly BinaryWriter w;

    public TokenWriter() => w = new BinaryWriter(buffer, Encoding.Unicode);

    public byte[] ToArray() => buffer.ToArray();

    public void Bytes(params byte[] bytes) => w.Write(bytes);

    void BVarChar(string s)
    {
        w.Write((byte)s.Length);
        w.Write(Encoding.Unicode.GetBytes(s));
    }

    public void EnvChange(byte type, byte[] value, bool characters)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(3 + value.Length));
        w.Write(type);
        w.Write((byte)(characters ? value.Length / 2 : value.Length));
        w.Write(value);
        w.Write((byte)0);
    }

    public void LoginAck()
    {
        w.Write((byte)0xAD);
        w.Write((ushort)(1 + 4 + 1 + 2 * 10 + 4));
        w.Write((byte)1);
        w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        BVarChar("SQL Server");
        w.Write(new byte[] { 16, 0, 0, 0 });
    }

    public void Done(byte token, ushort status, long count, ushort command = 0)
    {
        w.Write(token);
        w.Write(status);
        w.Write(command);
        w.Write(count);
    }

    public void ReturnStatus(int value)
    {
        w.Write((byte)0x79);
        w.Write(value);
    }

    public void Error(int number, string message)
    {
        const string server = "stand-in";
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
        w.Write(number);
        w.Write((byte)1);
        w.Write((byte)16);
        w.Write((ushort)message.Length);
        w.Write(Encoding.Unicode.GetBytes(message));
        BVarChar(server);
        BVarChar("");
        w.Write(1);
    }

    enum Kind { Int, BigInt, Float, DateTime, String }

    /// <summary>
    /// One result set: the column types come from the declared SQLite types (INT, DATETIME, …),
    /// else from the values; strings go as NVARCHAR(MAX), dates as DATETIME.
    /// </summary>
    public void ResultSet(SqliteDataReader reader, byte done)
    {
        int n = reader.FieldCount;
        var declared = new string[n];
        for (int i = 0; i < n; i++)
            try { declared[i] = reader.GetDataTypeName(i).ToUpperInvariant(); } catch (InvalidOperationException) { declared[i] = ""; }
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[n];
            reader.GetValues(row);
            rows.Add(row);
        }
        var kinds = new Kind[n];
        for (int i = 0; i < n; i++)
        {
            string d = declared[i];
            object sample = rows.Select(row => row[i]).FirstOrDefault(v => v is not DBNull);
            kinds[i] = d.Contains("INT") || (d == "" && sample is long) ? Kind.Int
                : d.Contains("DATE") ? Kind.DateTime
                : d.Contains("REAL") || d.Contains("FLOA") || d.Contains("DOUB") || d.Contains("DEC") || d.Contains("NUM") || (d == "" && sample is double) ? Kind.Float
                : Kind.String;
            if (kinds[i] == Kind.Int && rows.Any(row => row[i] is not DBNull && Convert.ToInt64(row[i]) is > int.MaxValue or < int.MinValue))
                kinds[i] = Kind.BigInt;
        }
        w.Write((byte)0x81);
        w.Write((ushort)n);
        for (int i = 0; i < n; i++)
        {
            w.Write(0);
            w.Write((ushort)1);
            switch (kinds[i])
            {
                case Kind.Int: w.Write(new byte[] { 0x26, 4 }); break;
                case Kind.BigInt: w.Write(new byte[] { 0x26, 8 }); break;
                case Kind.Float: w.Write(new byte[] { 0x6D, 8 }); break;
                case Kind.DateTime: w.Write(new byte[] { 0x6F, 8 }); break;
                default: w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(Collation); break;
            }
            BVarChar(reader.GetName(i));
        }
        foreach (var row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < n; i++)
                WriteValue(kinds[i], row[i]);
        }
        Done(done, MORE | COUNT, rows.Count, 0xC1);
    }

    void WriteValue(Kind kind, object value)
    {
        if (value is DBNull)
        {
            if (kind == Kind.String)
                w.Write(ulong.MaxValue);
            else
                w.Write((byte)0);
            return;
        }
        switch (kind)
        {
            case Kind.Int: w.Write((byte)4); w.Write(Convert.ToInt32(value)); break;
            case Kind.BigInt: w.Write((byte)8); w.Write(Convert.ToInt64(value)); break;
            case Kind.Float: w.Write((byte)8); w.Write(Convert.ToDouble(value)); break;
            case Kind.DateTime:
                var t = Convert.ToDateTime(value, System.Globalization.CultureInfo.InvariantCulture);
                w.Write((byte)8);
                w.Write((t.Date - new DateTime(1900, 1, 1)).Days);
                w.Write((uint)Math.Round(t.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                break;
            default:
                byte[] bytes = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                w.Write((ulong)bytes.Length);
                if (bytes.Length > 0)
                {
                    w.Write((uint)bytes.Length);
                    w.Write(bytes);
                }
                w.Write(0u);
                break;
        }
    }
}
