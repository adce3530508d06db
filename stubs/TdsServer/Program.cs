// TdsServer: a stand-in for Microsoft SQL Server, used by the tests and runs of BrataBex and BrataBexAdmin
// (through Mono's System.Data.SqlClient). Not part of the product.
// It speaks just enough TDS 7.4 (pre-login without TLS, LOGIN7, SQL batches) and runs each batch on
// SQLite through Mono.Data.Sqlite. Integers go back as INTN(8), everything else as NVARCHAR.
// Usage: mono TdsServer.exe <port> <database-file> [sql-file ...]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

class TdsServer
{
    const int PacketSize = 4096;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General_CI_AS
    static SqliteConnection db;
    static readonly object dbLock = new object();

    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: mono TdsServer.exe <port> <database-file> [sql-file ...]");
            return 2;
        }
        int port = int.Parse(args[0]);
        db = new SqliteConnection("Data Source=" + args[1]);
        db.Open();
        for (int i = 2; i < args.Length; i++)
        {
            try
            {
                using (SqliteCommand cmd = db.CreateCommand())
                {
                    cmd.CommandText = File.ReadAllText(args[i]);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(args[i] + ": " + e.Message.Replace("\n", " "));
                return 1;
            }
        }
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("listening on 127.0.0.1:" + port);
        Console.Out.Flush();
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            Thread t = new Thread(() => Serve(client));
            t.IsBackground = true;
            t.Start();
        }
    }

    static void Serve(TcpClient client)
    {
        try
        {
            using (client)
            {
                NetworkStream s = client.GetStream();
                int type;
                byte[] msg;
                while ((msg = ReadMessage(s, out type)) != null)
                {
                    // Only pre-login, login, SQL batch and attention are served. Anything else,
                    // such as an RPC request (type 3), which SQL Server executes, gets an error
                    // here.
                    if (type == 0x12) Send(s, PreLoginReply());
                    else if (type == 0x10) Send(s, LoginReply(msg));
                    else if (type == 0x01) Send(s, RunBatch(BatchText(msg)));
                    else if (type == 0x06) Send(s, Done(0x20, 0, 0)); // attention: acknowledge
                    else Send(s, Failure("TdsServer stand-in: TDS packet type " + type + " not supported"));
                }
            }
        }
        catch (Exception e)
        {
            if (!(e is IOException) && !(e is SocketException)) Console.Error.WriteLine(e);
        }
    }

    // One TDS message: the packets up to the one with the end-of-message status bit.
    // The other status bits (ignore, reset connection) need nothing here.
    static byte[] ReadMessage(Stream s, out int type)
    {
        MemoryStream body = new MemoryStream();
        type = 0;
        while (true)
        {
            byte[] head = ReadExact(s, 8);
            if (head == null) return null;
            type = head[0];
            byte[] data = ReadExact(s, ((head[2] << 8) | head[3]) - 8);
            if (data == null) return null;
            body.Write(data, 0, data.Length);
            if ((head[1] & 0x01) != 0) return body.ToArray();
        }
    }

    static byte[] ReadExact(Stream s, int n)
    {
        byte[] buf = new byte[Math.Max(n, 0)];
        int got = 0;
        while (got < buf.Length)
        {
            int k = s.Read(buf, got, buf.Length - got);
            if (k <= 0) return null;
            got += k;
        }
        return buf;
    }

    // Sends a reply (packet type 4, tabular result), cut into packets of PacketSize.
    static void Send(Stream s, byte[] data)
    {
        int off = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(PacketSize - 8, data.Length - off);
            bool last = off + n == data.Length;
            byte[] head = { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0x33, id++, 0 };
            s.Write(head, 0, 8);
            s.Write(data, off, n);
            off += n;
        } while (off < data.Length);
        s.Flush();
    }

    static byte[] PreLoginReply()
    {
        // Options: VERSION, ENCRYPTION = NOT_SUP, INSTOPT, THREADID (empty), MARS = off; then the data.
        byte[] data = { 0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02, 0x00, 0x00 };
        int[] lengths = { 6, 1, 1, 0, 1 };
        MemoryStream m = new MemoryStream();
        int offset = lengths.Length * 5 + 1;
        for (int i = 0; i < lengths.Length; i++)
        {
            m.WriteByte((byte)i);
            m.WriteByte((byte)(offset >> 8));
            m.WriteByte((byte)offset);
            m.WriteByte(0);
            m.WriteByte((byte)lengths[i]);
            offset += lengths[i];
        }
        m.WriteByte(0xFF);
        m.Write(data, 0, data.Length);
        return m.ToArray();
    }

    static byte[] LoginReply(byte[] login)
    {
        // LOGIN7: the database name's offset and length (in characters) are at bytes 68 and 70.
        string database = "master";
        if (login.Length >= 72)
        {
            // Only the database name is read. The user and password are never checked, so any
            // login succeeds, whereas SQL Server rejects bad credentials.
            int ib = login[68] | (login[69] << 8), cch = login[70] | (login[71] << 8);
            if (cch > 0 && ib + cch * 2 <= login.Length) database = Encoding.Unicode.GetString(login, ib, cch * 2);
        }
        MemoryStream m = new MemoryStream();
        BinaryWriter w = new BinaryWriter(m);
        MemoryStream e = new MemoryStream();
        BinaryWriter ew = new BinaryWriter(e);
        ew.Write((byte)1); BVarChar(ew, database); BVarChar(ew, "master");
        Token(w, 0xE3, e.ToArray());
        e.SetLength(0);
        ew.Write((byte)7); ew.Write((byte)5); ew.Write(Collation); ew.Write((byte)0);
        Token(w, 0xE3, e.ToArray());
        e.SetLength(0);
        ew.Write((byte)4); BVarChar(ew, PacketSize.ToString()); BVarChar(ew, PacketSize.ToString());
        Token(w, 0xE3, e.ToArray());
        e.SetLength(0);
        ew.Write((byte)1); ew.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
        BVarChar(ew, "TdsServer"); ew.Write(new byte[] { 15, 0, 0x07, 0xD0 });
        Token(w, 0xAD, e.ToArray());
        w.Write(Done(0, 0, 0));
        return m.ToArray();
    }

    // SQL batch: ALL_HEADERS (its first DWORD is its total length), then the text in UTF-16.
    static string BatchText(byte[] msg)
    {
        int skip = msg.Length >= 4 ? BitConverter.ToInt32(msg, 0) : 0;
        if (skip < 4 || skip > msg.Length) skip = 0;
        return Encoding.Unicode.GetString(msg, skip, msg.Length - skip);
    }

    static byte[] RunBatch(string sql)
    {
        MemoryStream m = new MemoryStream();
        BinaryWriter w = new BinaryWriter(m);
        lock (dbLock)
        {
            try
            {
                int affected = 0;
                if (sql.Trim().Length == 0) return Done(0, 0, 0); // SQLite refuses an empty text
                using (SqliteCommand cmd = db.CreateCommand())
                {
                    cmd.CommandText = sql;
                    using (SqliteDataReader r = cmd.ExecuteReader())
                    {
                        do
                        {
                            if (r.FieldCount > 0) WriteResult(w, r);
                        } while (r.NextResult());
                        affected = r.RecordsAffected;
                    }
                }
                w.Write(Done(0x10, 0, Math.Max(affected, 0)));
            }
            catch (Exception e)
            {
                return Failure(e.Message.Replace("\r\n", "\n").Replace("\n", ": "));
            }
        }
        return m.ToArray();
    }

    // One result set: COLMETADATA, ROWs, DONE. A column is INTN(8) when all its values are integers.
    static void WriteResult(BinaryWriter w, SqliteDataReader r)
    {
        int n = r.FieldCount;
        bool[] isInt = new bool[n];
        for (int i = 0; i < n; i++) isInt[i] = IsInteger(r.GetFieldType(i)); // the declared type, if no values
        List<object[]> rows = new List<object[]>();
        while (r.Read())
        {
            object[] row = new object[n];
            r.GetValues(row);
            rows.Add(row);
        }
        for (int i = 0; i < n; i++)
        {
            bool any = false, all = true;
            foreach (object[] row in rows)
            {
                if (row[i] is DBNull) continue;
                any = true;
                if (!IsInteger(row[i].GetType())) all = false;
            }
            if (any) isInt[i] = all;
        }
        w.Write((byte)0x81);
        w.Write((ushort)n);
        for (int i = 0; i < n; i++)
        {
            w.Write((uint)0);       // user type
            w.Write((ushort)0x0001); // nullable
            // Column types come from the values found and are only INTN(8) or NVARCHAR(4000). SQL
            // Server sends each column's declared type.
            if (isInt[i]) { w.Write((byte)0x26); w.Write((byte)8); }
            else { w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(Collation); }
            BVarChar(w, r.GetName(i));
        }
        foreach (object[] row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < n; i++)
            {
                object v = row[i];
                if (isInt[i])
                {
                    if (v is DBNull) w.Write((byte)0);
                    else { w.Write((byte)8); w.Write(Convert.ToInt64(v)); }
                }
                else if (v is DBNull) w.Write((ushort)0xFFFF);
                else
                {
                    string text = v is DateTime ? ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                        : Convert.ToString(v, CultureInfo.InvariantCulture);
                    if (text.Length > 4000) text = text.Substring(0, 4000);
                    w.Write((ushort)(text.Length * 2));
                    w.Write(Encoding.Unicode.GetBytes(text));
                }
            }
        }
        w.Write(Done(0x11, 0xC1, rows.Count)); // DONE_MORE | DONE_COUNT, after a SELECT
    }

    static bool IsInteger(Type t)
    {
        return t == typeof(long) || t == typeof(int) || t == typeof(short) || t == typeof(byte) || t == typeof(bool);
    }

    // ERROR (number 50000, class 16) with the message, then DONE with the error bit.
    static byte[] Failure(string message)
    {
        MemoryStream m = new MemoryStream();
        BinaryWriter w = new BinaryWriter(m);
        MemoryStream e = new MemoryStream();
        BinaryWriter ew = new BinaryWriter(e);
        // Every error carries number 50000, state 1, class 16, whatever its cause. SQL Server
        // sends the real error number.
        ew.Write(50000); ew.Write((byte)1); ew.Write((byte)16);
        ew.Write((ushort)message.Length); ew.Write(Encoding.Unicode.GetBytes(message));
        BVarChar(ew, "TdsServer"); BVarChar(ew, ""); ew.Write(1);
        Token(w, 0xAA, e.ToArray());
        w.Write(Done(0x02, 0, 0));
        return m.ToArray();
    }

    static byte[] Done(int status, int curCmd, long count)
    {
        MemoryStream m = new MemoryStream();
        BinaryWriter w = new BinaryWriter(m);
        w.Write((byte)0xFD); w.Write((ushort)status); w.Write((ushort)curCmd); w.Write(count);
        return m.ToArray();
    }

    static void Token(BinaryWriter w, byte token, byte[] body)
    {
        w.Write(token); w.Write((ushort)body.Length); w.Write(body);
    }

    static void BVarChar(BinaryWriter w, string s)
    {
        if (s.Length > 255) s = s.Substring(0, 255);
        w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s));
    }
}
