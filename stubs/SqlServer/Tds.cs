// Part of the SQL Server stand-in (see Program.cs): reading and writing the TDS data that it
// exchanges with Mono's SqlClient.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>A column as TDS describes it: INTN, FLTN, DATETIMN or NVARCHAR.</summary>
    internal sealed class Column
    {
        public const byte IntN = 0x26, FltN = 0x6D, DateTimeN = 0x6F, NVarChar = 0xE7;
        public string Name = "";
        public byte Type = NVarChar;
        public byte Size;                 // bytes of an INTN, FLTN or DATETIMN value
        public ushort MaxLength = 8000;   // NVARCHAR; 0xFFFF sends the values in PLP chunks
        public bool Identity;
    }

    /// <summary>An ERROR token for the client, which raises it as SqlException.</summary>
    internal sealed class TdsException : Exception
    {
        public readonly int Number;
        public TdsException(int number, string message) : base(message) { Number = number; }
    }

    internal sealed class TdsReader
    {
        private static readonly DateTime Epoch = new DateTime(1900, 1, 1);
        private readonly byte[] data;
        public int Position;

        public TdsReader(byte[] data) { this.data = data; }

        public bool More { get { return Position < data.Length; } }
        public int Remaining { get { return data.Length - Position; } }

        public byte Byte() { return data[Position++]; }
        public ushort UShort() { Position += 2; return BitConverter.ToUInt16(data, Position - 2); }
        public int Int() { Position += 4; return BitConverter.ToInt32(data, Position - 4); }
        public long Long() { Position += 8; return BitConverter.ToInt64(data, Position - 8); }
        public string Ucs2(int chars) { Position += 2 * chars; return Encoding.Unicode.GetString(data, Position - 2 * chars, 2 * chars); }

        /// <summary>TYPE_INFO of a parameter or a bulk-load column.</summary>
        public Column TypeInfo()
        {
            Column c = new Column { Type = Byte() };
            switch (c.Type)
            {
                case Column.IntN:
                case Column.FltN:
                case Column.DateTimeN:
                    c.Size = Byte();
                    break;
                case Column.NVarChar:
                    c.MaxLength = UShort();
                    Position += 5; // collation
                    break;
                default:
                    // Only INTN, FLTN, DATETIMN and NVARCHAR are read. Any other type, which SQL
                    // Server would accept, ends the request with an error.
                    throw new TdsException(50000, "TDS type 0x" + c.Type.ToString("X2") + " is not supported by the stand-in");
            }
            return c;
        }

        public object Value(Column c)
        {
            if (c.Type == Column.NVarChar)
            {
                if (c.MaxLength == 0xFFFF)
                {
                    if (Long() == -1)
                        return DBNull.Value;
                    StringBuilder text = new StringBuilder();
                    for (int chunk = Int(); chunk != 0; chunk = Int())
                        text.Append(Ucs2(chunk / 2));
                    return text.ToString();
                }
                ushort length = UShort();
                return length == 0xFFFF ? (object)DBNull.Value : Ucs2(length / 2);
            }
            byte size = Byte();
            if (size == 0)
                return DBNull.Value;
            switch (c.Type)
            {
                case Column.IntN:
                    return size == 1 ? Byte() : size == 2 ? (short)UShort() : size == 4 ? Int() : (object)Long();
                case Column.FltN:
                    Position += size;
                    return size == 4 ? BitConverter.ToSingle(data, Position - 4) : BitConverter.ToDouble(data, Position - 8);
                default:
                    if (size == 4)
                        return Epoch.AddDays(UShort()).AddMinutes(UShort());
                    return Epoch.AddDays(Int()).AddMilliseconds((uint)Int() / 0.3);
            }
        }
    }

    internal sealed class TdsWriter
    {
        public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        private const ushort SelectCommand = 0xC1;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime Epoch = new DateTime(1900, 1, 1);
        private readonly MemoryStream buffer = new MemoryStream();
        private readonly BinaryWriter w;

        public TdsWriter() { w = new BinaryWriter(buffer); }

        public byte[] ToArray() { return buffer.ToArray(); }
        public void Clear() { buffer.SetLength(0); }

        private void Bytes(params byte[] b) { w.Write(b); }
        private void BVarChar(string s) { w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

        /// <summary>PRELOGIN answer: VERSION, and ENCRYPTION 0x02 (not supported), so no TLS.</summary>
        public void PreLogin()
        {
            Bytes(0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 0x02);
        }

        /// <summary>LOGINACK for TDS 7.4 and the ENVCHANGE of the collation.</summary>
        public void LoginAck()
        {
            const string name = "SQL Server stand-in";
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + 2 * name.Length + 4));
            w.Write((byte)1);
            Bytes(0x74, 0x00, 0x00, 0x04);
            BVarChar(name);
            Bytes(15, 0, 0x07, 0xD0);
            w.Write((byte)0xE3);
            w.Write((ushort)8);
            Bytes(7, 5);
            Bytes(Collation);
            w.Write((byte)0);
        }

        public void Done(ushort status, long count)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(count);
        }

        public void Error(int number, string message)
        {
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 1 + 4));
            w.Write(number);
            Bytes(1, 16);
            w.Write((ushort)message.Length);
            w.Write(Encoding.Unicode.GetBytes(message));
            BVarChar("");
            BVarChar("");
            w.Write(1);
        }

        /// <summary>COLMETADATA, a ROW for each row and a DONE that counts them.</summary>
        public void Result(IList<Column> columns, IList<object[]> rows)
        {
            w.Write((byte)0x81);
            w.Write((ushort)columns.Count);
            foreach (Column c in columns)
            {
                w.Write(0);
                // Every column, the identity one included, is flagged nullable, where SQL Server
                // reports each column's declared nullability.
                w.Write((ushort)(c.Identity ? 0x11 : 0x01));
                w.Write(c.Type);
                if (c.Type == Column.NVarChar)
                {
                    w.Write(c.MaxLength);
                    Bytes(Collation);
                }
                else
                    w.Write(c.Size);
                BVarChar(c.Name);
            }
            foreach (object[] row in rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < columns.Count; i++)
                    Value(columns[i], row[i]);
            }
            w.Write((byte)0xFD);
            w.Write((ushort)(DoneMore | DoneCount));
            w.Write(SelectCommand);
            w.Write((long)rows.Count);
        }

        private void Value(Column c, object v)
        {
            bool isNull = v == null || v is DBNull;
            if (c.Type == Column.NVarChar)
            {
                byte[] text = isNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
                if (c.MaxLength == 0xFFFF)
                {
                    w.Write(isNull ? -1L : text.Length);
                    if (isNull)
                        return;
                    if (text.Length > 0)
                    {
                        w.Write(text.Length);
                        w.Write(text);
                    }
                    w.Write(0);
                }
                else if (isNull)
                    w.Write((ushort)0xFFFF);
                else
                {
                    w.Write((ushort)text.Length);
                    w.Write(text);
                }
                return;
            }
            if (isNull)
            {
                w.Write((byte)0);
                return;
            }
            w.Write(c.Size);
            if (c.Type == Column.IntN && c.Size == 4)
                w.Write(Convert.ToInt32(v));
            else if (c.Type == Column.IntN)
                w.Write(Convert.ToInt64(v));
            else if (c.Type == Column.FltN)
                w.Write(Convert.ToDouble(v));
            else
            {
                DateTime d = Convert.ToDateTime(v, CultureInfo.InvariantCulture);
                w.Write((d.Date - Epoch).Days);
                w.Write((uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3));
            }
        }
    }
}
