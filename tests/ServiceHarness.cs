using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using BrataBex;

// Starts BrataBex.DnsService the way OnStart does, on settings written to fenvirex_dns\servers.xml, and speaks DNS to it.
public class ServiceHarness : DnsService
{
    public static int NextPort = 14400;
    public readonly SqlStub Sql;
    public readonly UdpClient Client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

    public ServiceHarness(Dictionary<string, string> settings = null, params string[] sqlFiles)
    {
        int port = NextPort++;
        var all = new Dictionary<string, string> { { "Type", "1" }, { "IP", "127.0.0.1" }, { "Port", port.ToString() }, { "ID", "sa" },
            { "PW", "sa" }, { "Database", "evribex" }, { "ListenMode", "IPLIST" }, { "ListenIPList", "127.0.0.1" }, { "ExceptionLog", "1" } };
        if (settings != null)
            foreach (var pair in settings) all[pair.Key] = pair.Value;
        string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fenvirex_dns");
        System.IO.Directory.CreateDirectory(dir);
        var xml = new StringBuilder("<main><settings>");
        foreach (var pair in all) xml.Append("<setting name=\"" + pair.Key + "\" value=\"" + pair.Value + "\" />");
        File.WriteAllText(Path.Combine(dir, "servers.xml"), xml.Append("</settings></main>").ToString());
        string logs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
        if (System.IO.Directory.Exists(logs))
            foreach (string log in System.IO.Directory.GetFiles(logs)) File.Delete(log);
        Sql = new SqlStub(port, sqlFiles.Length > 0 ? sqlFiles : new[] { SqlStub.Schema, SqlStub.Sample });
        LoadSettings();
        listeners = new[] { new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)) };
        Client.Client.ReceiveTimeout = 2000;
    }

    public void Start() { OnStart(new string[0]); }
    public new void Stop() { OnStop(); }

    // A query as a resolver sends it
    public static byte[] Query(string name, int type, int questions = 1, int id = 0x1234)
    {
        var q = new List<byte> { (byte)(id >> 8), (byte)id, 1, 0, 0, (byte)questions, 0, 0, 0, 0, 0, 0 };
        foreach (string label in name.Split('.'))
        {
            q.Add((byte)label.Length);
            q.AddRange(Encoding.ASCII.GetBytes(label));
        }
        q.AddRange(new byte[] { 0, (byte)(type >> 8), (byte)type, 0, 1 });
        return q.ToArray();
    }

    // Hands a datagram from Client to CheckRecordState, as ReceiveLoop does; returns the reply or null
    public Reply Ask(byte[] datagram, IPEndPoint from = null)
    {
        var query = new DnsServer { RecvBuffer = datagram, LocalEndPoint = from ?? (IPEndPoint)Client.Client.LocalEndPoint, MaxConnections = 0, SocketTimeout = -1 };
        CheckRecordState(query);
        if (query.Transport == WorkerStage.Forward)
            ForwardQuery(query);
        return Receive(Client);
    }

    public Reply Ask(string name, int type) { return Ask(Query(name, type)); }

    public static Reply Receive(UdpClient client)
    {
        try
        {
            var from = new IPEndPoint(IPAddress.Any, 0);
            return new Reply(client.Receive(ref from));
        }
        catch (SocketException) { return null; }
    }

    protected override void Dispose(bool disposing)
    {
        foreach (var listener in listeners) if (listener != null) listener.Close();
        Client.Close();
        Sql.Dispose();
        base.Dispose(disposing);
    }

    public string Log(string name)
    {
        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", name);
        return File.Exists(path) ? File.ReadAllText(path) : "";
    }
}

// The records of a reply, each as "name type data" (MX "name 15 pref host", SOA "name 6 mname rname serial ...")
public class Reply
{
    public int Flags, Answers, Authority;
    public List<string> Records = new List<string>();

    public Reply(byte[] b)
    {
        Flags = b[2] << 8 | b[3];
        Answers = b[6] << 8 | b[7];
        Authority = b[8] << 8 | b[9];
        int p = 12;
        Name(b, ref p);
        p += 4;
        for (int i = 0; i < Answers + Authority; i++)
        {
            string name = Name(b, ref p);
            int type = b[p] << 8 | b[p + 1];
            int length = b[p + 8] << 8 | b[p + 9];
            p += 10;
            int end = p + length;
            string data;
            if (type == 1) data = b[p] + "." + b[p + 1] + "." + b[p + 2] + "." + b[p + 3];
            else if (type == 15) { data = (b[p] << 8 | b[p + 1]) + " "; p += 2; data += Name(b, ref p); }
            else if (type == 16) data = Encoding.ASCII.GetString(b, p + 1, b[p]);
            else if (type == 6)
            {
                data = Name(b, ref p) + " " + Name(b, ref p);
                for (int n = 0; n < 5; n++, p += 4) data += " " + ((long)b[p] << 24 | (long)b[p + 1] << 16 | (long)b[p + 2] << 8 | b[p + 3]);
            }
            else data = Name(b, ref p);
            if (p != end && type != 1 && type != 16) throw new Exception("record length " + length + " does not match its data");
            p = end;
            Records.Add(name + " " + type + " " + data);
        }
    }

    private static string Name(byte[] b, ref int p)
    {
        var labels = new List<string>();
        int jump = -1;
        while (b[p] != 0)
        {
            if ((b[p] & 0xC0) == 0xC0)
            {
                if (jump < 0) jump = p + 2;
                p = (b[p] & 0x3F) << 8 | b[p + 1];
                continue;
            }
            labels.Add(Encoding.ASCII.GetString(b, p + 1, b[p]));
            p += b[p] + 1;
        }
        p = jump < 0 ? p + 1 : jump;
        return string.Join(".", labels);
    }
}
