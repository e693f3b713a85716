// Stand-in for SQL Server: answers the TDS requests of System.Data.SqlClient (Encrypt=False, no TLS) on
// 127.0.0.1 and runs each statement on a SQLite database file through Microsoft.Data.Sqlite.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace StandIn
{
    public class TdsServer
    {
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime DatetimeBase = new DateTime(1900, 1, 1);
        private readonly SqliteConnection db;
        private readonly TcpListener listener;

        private int port;
        public int Port
        {
            get { return port; }
        }

        /// <summary>
        /// Opens (or creates) the database file, runs the schema script when it has no tables yet, and
        /// listens on 127.0.0.1 at the port (0 takes a free one).
        /// </summary>
        public TdsServer(int port, string databaseFile, string schemaFile)
        {
            db = new SqliteConnection("Data Source=" + databaseFile);
            db.Open();
            SqliteCommand cmd = db.CreateCommand();
            cmd.CommandText = "SELECT count(*) FROM sqlite_master WHERE type = 'table'";
            if ((long)cmd.ExecuteScalar() == 0)
            {
                cmd.CommandText = File.ReadAllText(schemaFile);
                cmd.ExecuteNonQuery();
            }
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            this.port = ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Accepts connections until the process ends, each served on a thread of its own.
        /// </summary>
        public void Run()
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        byte type;
                        byte[] message = ReadMessage(stream, out type);
                        Send(stream, Answer(type, message));
                    }
                }
                catch (IOException)
                {
                    // The client closed the connection.
                }
            }
        }

        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                stream.ReadExactly(header);
                byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(data);
                message.Write(data);
            }
            while ((header[1] & 0x01) == 0);
            type = header[0];
            return message.ToArray();
        }

        private static void Send(Stream stream, byte[] reply)
        {
            int offset = 0;
            byte id = 1;
            do
            {
                int size = Math.Min(4088, reply.Length - offset);
                bool last = offset + size == reply.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, id++, 0 });
                stream.Write(reply, offset, size);
                offset += size;
            }
            while (offset < reply.Length);
        }

        private byte[] Answer(byte type, byte[] message)
        {
            MemoryStream output = new MemoryStream();
            BinaryWriter w = new BinaryWriter(output);
            if (type == 0x12)
            {
                // PRELOGIN: only the ENCRYPTION option, 0x02 = not supported, so the client uses no TLS.
                w.Write(new byte[] { 0x01, 0x00, 0x06, 0x00, 0x01, 0xFF, 0x02 });
            }
            else if (type == 0x10)
            {
                // LOGIN7: any login is accepted. Collation ENVCHANGE, LOGINACK for TDS 7.4, DONE.
                w.Write((byte)0xE3);
                // Only the collation ENVCHANGE is sent; SQL Server also reports the database,
                // language and packet size at login, while here Initial Catalog is ignored and
                // every connection uses the one database file.
                w.Write((ushort)8);
                w.Write((byte)7);
                w.Write((byte)5);
                w.Write(Collation);
                w.Write((byte)0);
                byte[] name = Encoding.Unicode.GetBytes("StandIn");
                w.Write((byte)0xAD);
                w.Write((ushort)(10 + name.Length));
                w.Write((byte)1);
                w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                w.Write((byte)(name.Length / 2));
                w.Write(name);
                w.Write(new byte[] { 1, 0, 0, 0 });
                WriteDone(w, 0, 0);
            }
            else
            {
                try
                {
                    BinaryReader r = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
                    r.ReadBytes(r.ReadInt32() - 4);
                    SqliteCommand cmd = db.CreateCommand();
                    if (type == 0x01)
                    {
                        cmd.CommandText = Encoding.Unicode.GetString(r.ReadBytes(message.Length - (int)r.BaseStream.Position));
                    }
                    else
                    {
                        // RPC sp_executesql: procedure id and option flags, then the statement, the
                        // declaration string and the parameters, each with its name, status and value.
                        r.ReadBytes(6);
                        for (int i = 0; r.BaseStream.Position < message.Length; i++)
                        {
                            string name = new string(r.ReadChars(r.ReadByte()));
                            r.ReadByte();
                            object value = ReadValue(r);
                            if (i == 0)
                                cmd.CommandText = (string)value;
                            else if (i > 1)
                                cmd.Parameters.AddWithValue(name, value);
                        }
                    }
                    cmd.CommandText = Translate(cmd.CommandText);
                    // All connections share one SQLite connection and run one statement at a time
                    // under this lock, with no per-session transactions, unlike SQL Server's
                    // separate sessions.
                    lock (db)
                    {
                        Execute(cmd, w);
                    }
                }
                catch (Exception ex)
                {
                    output.SetLength(0);
                    // The text is the exception's own message, such as SQLite's wording for a
                    // constraint failure, not SQL Server's message.
                    byte[] text = Encoding.Unicode.GetBytes(ex.Message);
                    w.Write((byte)0xAA);
                    w.Write((ushort)(14 + text.Length));
                    // Every failure is sent as error number 50000, state 1, severity 16, where SQL
                    // Server gives the specific number, such as 2627 for a duplicate primary key.
                    w.Write(50000);
                    w.Write((byte)1);
                    w.Write((byte)16);
                    w.Write((ushort)(text.Length / 2));
                    w.Write(text);
                    w.Write((byte)0);
                    w.Write((byte)0);
                    w.Write(0);
                    WriteDone(w, 0x02, 0);
                }
            }
            w.Flush();
            return output.ToArray();
        }

        private static object ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            if (type == 0xE7)
            {
                // NVARCHAR: max length, collation, then a 2-byte length or, for nvarchar(max), PLP chunks.
                ushort max = r.ReadUInt16();
                r.ReadBytes(5);
                if (max != 0xFFFF)
                {
                    ushort length = r.ReadUInt16();
                    return length == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(r.ReadBytes(length));
                }
                if (r.ReadUInt64() == ulong.MaxValue)
                    return DBNull.Value;
                MemoryStream text = new MemoryStream();
                for (uint chunk = r.ReadUInt32(); chunk != 0; chunk = r.ReadUInt32())
                    text.Write(r.ReadBytes((int)chunk));
                return Encoding.Unicode.GetString(text.ToArray());
            }
            if (type == 0x63)
            {
                // NTEXT: max length, collation, length, text.
                r.ReadBytes(9);
                return Encoding.Unicode.GetString(r.ReadBytes(r.ReadInt32()));
            }
            if (type == 0x68 || type == 0x6F)
                r.ReadByte();
            else if (type != 0x28)
                throw new NotSupportedException("The stand-in does not read parameters of TDS type 0x" + type.ToString("X2") + ".");
            byte[] data = r.ReadBytes(r.ReadByte());
            if (data.Length == 0)
                return DBNull.Value;
            if (type == 0x68)
                return (long)data[0];
            if (type == 0x28)
                return DateTime.MinValue.AddDays(data[0] | data[1] << 8 | data[2] << 16).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            DateTime value = DatetimeBase.AddDays(BitConverter.ToInt32(data, 0)).AddTicks(BitConverter.ToUInt32(data, 4) * 100000L / 3);
            return value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Rewrites what SQLite lacks: the three-part table name and month()/year(), which become
        /// integers so that '3' and '03' both equal March.
        /// </summary>
        private static string Translate(string sql)
        {
            // Only this one three-part prefix is removed; other database or schema prefixes reach
            // SQLite unchanged.
            sql = Regex.Replace(sql, @"\[AutoCarParking\]\.\[dbo\]\.", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bmonth\(([^)]*)\)", "CAST(strftime('%m', $1) AS INTEGER)", RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"\byear\(([^)]*)\)", "CAST(strftime('%Y', $1) AS INTEGER)", RegexOptions.IgnoreCase);
        }

        private static void Execute(SqliteCommand cmd, BinaryWriter w)
        {
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                if (reader.FieldCount == 0)
                {
                    WriteDone(w, 0x10, reader.RecordsAffected);
                    return;
                }
                // The first row is read before the column types are taken: an expression such as
                // COUNT has no declared type, only the type of its value.
                bool more = reader.Read();
                byte[] types = new byte[reader.FieldCount];
                w.Write((byte)0x81);
                w.Write((ushort)types.Length);
                for (int i = 0; i < types.Length; i++)
                {
                    string declared = reader.GetDataTypeName(i).ToLowerInvariant();
                    // Column types come from SQLite's declared type names, so a column SQL Server
                    // would send as decimal or float is sent here as nvarchar text, and every
                    // declared integer type, bigint included, as a 4-byte int.
                    types[i] = declared == "bit" ? (byte)0x68 : declared.StartsWith("datetime") ? (byte)0x6F
                        : declared == "date" ? (byte)0x28 : declared.Contains("int") ? (byte)0x26 : (byte)0xE7;
                    w.Write(0);
                    // Every column is flagged nullable, whatever the schema says.
                    w.Write((ushort)0x0001);
                    w.Write(types[i]);
                    if (types[i] == 0xE7)
                    {
                        w.Write((ushort)8000);
                        w.Write(Collation);
                    }
                    else if (types[i] != 0x28)
                        w.Write((byte)(types[i] == 0x68 ? 1 : types[i] == 0x26 ? 4 : 8));
                    byte[] name = Encoding.Unicode.GetBytes(reader.GetName(i));
                    w.Write((byte)(name.Length / 2));
                    w.Write(name);
                }
                long rows = 0;
                for (; more; more = reader.Read(), rows++)
                {
                    w.Write((byte)0xD1);
                    for (int i = 0; i < types.Length; i++)
                        WriteValue(w, types[i], reader.IsDBNull(i) ? null : reader.GetValue(i));
                }
                WriteDone(w, 0x10, rows);
            }
        }

        private static void WriteValue(BinaryWriter w, byte type, object value)
        {
            if (value == null)
            {
                if (type == 0xE7)
                    w.Write((ushort)0xFFFF);
                else
                    w.Write((byte)0);
            }
            else if (type == 0xE7)
            {
                byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                w.Write((ushort)text.Length);
                w.Write(text);
            }
            else if (type == 0x68)
            {
                w.Write((byte)1);
                w.Write((byte)(Convert.ToInt64(value) != 0 ? 1 : 0));
            }
            else if (type == 0x26)
            {
                w.Write((byte)4);
                w.Write(Convert.ToInt32(value));
            }
            else
            {
                DateTime date = DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                if (type == 0x28)
                {
                    int days = (date - DateTime.MinValue).Days;
                    w.Write(new byte[] { 3, (byte)days, (byte)(days >> 8), (byte)(days >> 16) });
                }
                else
                {
                    w.Write((byte)8);
                    w.Write((date.Date - DatetimeBase).Days);
                    w.Write((uint)(date.TimeOfDay.Ticks * 3 / 100000));
                }
            }
        }

        private static void WriteDone(BinaryWriter w, ushort status, long rows)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(rows);
        }
    }
}
