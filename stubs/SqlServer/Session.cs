// Part of the SQL Server stand-in (see Program.cs): one client connection, its TDS messages in,
// and the answers out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

namespace SqlServerStandIn
{
    internal sealed class Session
    {
        private const byte SqlBatch = 0x01, Rpc = 0x03, Attention = 0x06, BulkLoad = 0x07, Login = 0x10, PreLogin = 0x12;
        private const int PacketSize = 4096;
        private readonly TcpClient client;
        private readonly Database db;
        private readonly Stream stream;

        /// <summary>The table named by the last "insert bulk"; the next bulk load fills it.</summary>
        public string BulkTable;

        public Session(TcpClient client, Database db)
        {
            this.client = client;
            this.db = db;
            stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                using (client)
                {
                    byte type;
                    byte[] message;
                    while ((message = Read(out type)) != null)
                    {
                        TdsWriter reply = new TdsWriter();
                        lock (db)
                            Handle(type, message, reply);
                        Send(reply.ToArray());
                    }
                }
            }
            catch (IOException)
            {
                // the client went away
            }
        }

        private void Handle(byte type, byte[] message, TdsWriter reply)
        {
            try
            {
                TdsReader r = new TdsReader(message);
                long count = -1; // rows affected, for the final DONE
                switch (type)
                {
                    case PreLogin:
                        reply.PreLogin();
                        return;
                    case Login:
                        // Any login is accepted with no check of user or password, unlike SQL
                        // Server.
                        reply.LoginAck();
                        break;
                    case Attention:
                        reply.Done(TdsWriter.DoneAttention, 0);
                        return;
                    case SqlBatch:
                        r.Position = r.Int(); // ALL_HEADERS
                        count = db.Batch(r.Ucs2(r.Remaining / 2), this, reply);
                        break;
                    case Rpc:
                        r.Position = r.Int();
                        count = Call(r, reply);
                        break;
                    case BulkLoad:
                        count = db.BulkLoad(BulkTable, r);
                        break;
                    default:
                        throw new TdsException(50000, "TDS message type " + type + " is not supported by the stand-in");
                }
                reply.Done(count >= 0 ? TdsWriter.DoneCount : (ushort)0, Math.Max(count, 0));
            }
            catch (Exception ex)
            {
                // Output already written for this request, such as result sets before the failing
                // statement, is dropped, so the client sees only the error. SQL Server would have
                // sent those results first.
                reply.Clear();
                TdsException tds = ex as TdsException;
                reply.Error(tds != null ? tds.Number : 50000, ex.Message);
                reply.Done(TdsWriter.DoneError, 0);
            }
        }

        /// <summary>An RPC: sp_executesql (procedure id 10) or a procedure by its name.</summary>
        private long Call(TdsReader r, TdsWriter reply)
        {
            ushort nameLength = r.UShort();
            string procedure = nameLength != 0xFFFF ? r.Ucs2(nameLength) : r.UShort() == 10 ? null : "unknown procedure";
            r.UShort(); // option flags
            List<string> names = new List<string>();
            List<object> values = new List<object>();
            string notSupplied = null;
            while (r.More)
            {
                string name = r.Ucs2(r.Byte());
                byte status = r.Byte();
                values.Add(r.Value(r.TypeInfo()));
                names.Add(name);
                if ((status & 0x02) != 0 && notSupplied == null && names.Count > 2)
                    notSupplied = name;
            }
            if (procedure != null)
                return db.Call(procedure, names, values, reply);
            // sp_executesql: @stmt, @params, then the statement's own parameters
            if (notSupplied != null)
                throw new TdsException(8178, "The parameterized query '(" + values[1] + ")' expects the parameter '" + notSupplied + "', which was not supplied.");
            return db.Run((string)values[0], names.GetRange(2, names.Count - 2), values.GetRange(2, values.Count - 2), reply);
        }

        private byte[] Read(out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            while (true)
            {
                if (!Fill(header))
                {
                    type = 0;
                    return null;
                }
                type = header[0];
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!Fill(body))
                    return null;
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0) // end of message; 0x08 (reset) needs nothing here
                    return message.ToArray();
            }
        }

        private bool Fill(byte[] b)
        {
            for (int offset = 0, n; offset < b.Length; offset += n)
            {
                if ((n = stream.Read(b, offset, b.Length - offset)) == 0)
                    return false;
            }
            return true;
        }

        /// <summary>Sends the reply as one message of type 0x04 in packets of PacketSize bytes.</summary>
        private void Send(byte[] payload)
        {
            // Packets are at most 4096 bytes whatever packet size the login asked for, whereas SQL
            // Server uses the negotiated size.
            const int chunk = PacketSize - 8;
            byte id = 1;
            for (int offset = 0; ; offset += chunk)
            {
                int n = Math.Min(chunk, payload.Length - offset);
                bool last = offset + n >= payload.Length;
                byte[] header = { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 };
                stream.Write(header, 0, header.Length);
                stream.Write(payload, offset, n);
                if (last)
                    return;
            }
        }
    }
}
