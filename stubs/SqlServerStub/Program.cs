// SQL Server stand-in, not SQL Server: a small TDS 7.4 server on 127.0.0.1 that lets the program run and
// be tested here, where SQL Server cannot be installed. Each SQL text, with its parameters, is run on
// SQLite (Mono.Data.Sqlite); the real rows, counts and errors go back. Of T-SQL it passes on only what the
// program and db/schema.sql use: SET IDENTITY_INSERT lines, dbo. prefixes and int IDENTITY(1,1).
// Usage: mono SqlServerStub.exe PORT DATABASE(a file or :memory:) [SCHEMA.sql ...]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStub
{
    internal static class Program
    {
        private static readonly byte[] Collation = { 9, 4, 0xD0, 0, 0x34 };
        private static readonly Encoding Cp1252 = Encoding.GetEncoding(1252);
        private static SqliteConnection db;

        private static void Main(string[] args)
        {
            db = new SqliteConnection("Data Source=" + args[1]);
            db.Open();
            for (int i = 2; i < args.Length; i++)
                Run(File.ReadAllText(args[i]), new List<SqliteParameter>(), new BinaryWriter(Stream.Null));
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            {
                Stream net = client.GetStream();
                int type;
                byte[] msg;
                while ((msg = ReadMessage(net, out type)) != null)
                {
                    MemoryStream reply = new MemoryStream();
                    BinaryWriter w = new BinaryWriter(reply);
                    // Every connection shares the one SQLite connection and is answered one
                    // message at a time, unlike SQL Server, which runs sessions concurrently.
                    lock (db)
                    {
                        try
                        {
                            Answer(type, msg, w);
                        }
                        catch (Exception e)
                        {
                            // Any failure, whatever its cause, goes back as error 50000 of
                            // severity 16 carrying the exception text, unlike SQL Server, which
                            // sends each error's own number and severity.
                            byte[] text = Encoding.Unicode.GetBytes(e.Message), server = Encoding.Unicode.GetBytes("stub");
                            w.Write((byte)0xAA);
                            w.Write((ushort)(14 + text.Length + server.Length));
                            w.Write(50000);
                            w.Write((byte)1);
                            w.Write((byte)16);
                            w.Write((ushort)e.Message.Length);
                            w.Write(text);
                            w.Write((byte)4);
                            w.Write(server);
                            w.Write((byte)0);
                            w.Write(1);
                            Done(w, 2, 0);
                        }
                    }
                    Send(net, reply.ToArray());
                }
            }
        }

        private static void Answer(int type, byte[] msg, BinaryWriter w)
        {
            if (type == 0x12)
            {
                // PRELOGIN: VERSION 15.0.2000, ENCRYPTION 2 (not supported)
                w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 7, 0xD0, 0, 0, 2 });
                return;
            }
            if (type == 0x10)
            {
                // LOGIN7, any login: collation ENVCHANGE, LOGINACK (TDS 7.4), DONE
                w.Write(new byte[] { 0xE3, 8, 0, 7, 5 });
                w.Write(Collation);
                w.Write((byte)0);
                w.Write(new byte[] { 0xAD, 18, 0, 1, 0x74, 0, 0, 4, 4 });
                w.Write(Encoding.Unicode.GetBytes("stub"));
                w.Write(new byte[] { 15, 0, 0, 0 });
                Done(w, 0, 0);
                return;
            }
            int p = BitConverter.ToInt32(msg, 0);
            List<SqliteParameter> ps = new List<SqliteParameter>();
            if (type == 0x01)
            {
                Run(Encoding.Unicode.GetString(msg, p, msg.Length - p), ps, w);
                return;
            }
            // Message types other than prelogin, login, SQL batch and RPC are refused, where SQL
            // Server also takes attention, bulk load and transaction manager requests.
            if (type != 0x03)
                throw new NotSupportedException("TDS message type " + type);
            // RPC sp_executesql: statement, declarations, then the parameters
            p += 6;
            // The procedure name is never read, so any RPC runs as sp_executesql; only NTEXT,
            // NVARCHAR and VARCHAR parameters are accepted, the declarations are skipped and each
            // value is bound as text.
            string sql = null;
            for (int n = 0; p < msg.Length; n++)
            {
                string name = Encoding.Unicode.GetString(msg, p + 1, msg[p] * 2);
                p += 1 + msg[p] * 2 + 1;
                byte t = msg[p++];
                byte[] data;
                if (t == 0x63)
                {
                    int len = BitConverter.ToInt32(msg, p + 9);
                    data = len < 0 ? null : Slice(msg, p + 13, len);
                    p += 13 + Math.Max(len, 0);
                }
                else if (t == 0xE7 || t == 0xA7)
                {
                    bool plp = BitConverter.ToUInt16(msg, p) == 0xFFFF;
                    p += 7;
                    data = plp ? ReadPlp(msg, ref p) : ReadShort(msg, ref p);
                }
                else
                    throw new NotSupportedException("parameter type " + t);
                string value = data == null ? null : (t == 0xA7 ? Cp1252 : Encoding.Unicode).GetString(data);
                if (n == 0)
                    sql = value;
                else if (n > 1)
                    ps.Add(new SqliteParameter(name, (object)value ?? DBNull.Value));
            }
            Run(sql, ps, w);
        }

        private static void Run(string sql, List<SqliteParameter> ps, BinaryWriter w)
        {
            // SET IDENTITY_INSERT lines are dropped, so the setting has no effect here.
            sql = Regex.Replace(sql, @"^[ \t]*SET[ \t]+IDENTITY_INSERT[ \t]+\S+[ \t]+(ON|OFF)[ \t\r]*$", "", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            sql = Regex.Replace(sql, @"\bdbo\.", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bint\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", "INTEGER", RegexOptions.IgnoreCase);
            if (sql.Trim().Length == 0)
            {
                Done(w, 0, 0);
                return;
            }
            using (SqliteCommand cmd = new SqliteCommand(sql, db))
            {
                cmd.Parameters.AddRange(ps.ToArray());
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    do
                    {
                        if (r.FieldCount == 0)
                            continue;
                        w.Write((byte)0x81);
                        w.Write((ushort)r.FieldCount);
                        for (int i = 0; i < r.FieldCount; i++)
                        {
                            // user type, flags (nullable), NVARCHAR(4000), column name
                            w.Write(0);
                            w.Write((ushort)1);
                            w.Write((byte)0xE7);
                            w.Write((ushort)8000);
                            w.Write(Collation);
                            w.Write((byte)r.GetName(i).Length);
                            w.Write(Encoding.Unicode.GetBytes(r.GetName(i)));
                        }
                        long rows = 0;
                        for (; r.Read(); rows++)
                        {
                            w.Write((byte)0xD1);
                            for (int i = 0; i < r.FieldCount; i++)
                            {
                                // Each value goes out as its invariant-culture text, so every
                                // column reaches the client as a string, unlike SQL Server, which
                                // sends each column in its own type.
                                byte[] b = r.IsDBNull(i) ? null : Encoding.Unicode.GetBytes(Convert.ToString(r.GetValue(i), CultureInfo.InvariantCulture));
                                w.Write((ushort)(b == null ? 0xFFFF : b.Length));
                                if (b != null)
                                    w.Write(b);
                            }
                        }
                        Done(w, 0x11, rows);
                    }
                    while (r.NextResult());
                    Done(w, r.RecordsAffected < 0 ? 0 : 0x10, Math.Max(r.RecordsAffected, 0));
                }
            }
        }

        private static void Done(BinaryWriter w, int status, long count)
        {
            w.Write((byte)0xFD);
            w.Write((ushort)status);
            w.Write((ushort)0);
            w.Write(count);
        }

        private static byte[] ReadShort(byte[] msg, ref int p)
        {
            int len = BitConverter.ToUInt16(msg, p);
            p += 2;
            if (len == 0xFFFF)
                return null;
            p += len;
            return Slice(msg, p - len, len);
        }

        private static byte[] ReadPlp(byte[] msg, ref int p)
        {
            bool isNull = BitConverter.ToInt64(msg, p) == -1;
            p += 8;
            if (isNull)
                return null;
            MemoryStream m = new MemoryStream();
            for (int len; (len = BitConverter.ToInt32(msg, p)) > 0; p += len)
            {
                p += 4;
                m.Write(msg, p, len);
            }
            p += 4;
            return m.ToArray();
        }

        private static byte[] Slice(byte[] msg, int p, int len)
        {
            byte[] b = new byte[len];
            Array.Copy(msg, p, b, 0, len);
            return b;
        }

        private static byte[] ReadMessage(Stream net, out int type)
        {
            MemoryStream m = new MemoryStream();
            byte[] head = new byte[8];
            do
            {
                if (!ReadFull(net, head))
                {
                    type = 0;
                    return null;
                }
                byte[] body = new byte[(head[2] << 8 | head[3]) - 8];
                if (!ReadFull(net, body))
                {
                    type = 0;
                    return null;
                }
                m.Write(body, 0, body.Length);
            }
            while ((head[1] & 1) == 0);
            type = head[0];
            return m.ToArray();
        }

        private static bool ReadFull(Stream net, byte[] b)
        {
            for (int got = 0, n; got < b.Length; got += n)
            {
                try
                {
                    n = net.Read(b, got, b.Length - got);
                }
                catch (IOException)
                {
                    return false;
                }
                if (n <= 0)
                    return false;
            }
            return true;
        }

        private static void Send(Stream net, byte[] data)
        {
            int off = 0;
            do
            {
                int n = Math.Min(4088, data.Length - off);
                net.Write(new byte[] { 4, (byte)(off + n == data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, 1, 0 }, 0, 8);
                net.Write(data, off, n);
                off += n;
            }
            while (off < data.Length);
        }
    }
}
