using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BrataBex;
using Xunit;

public class ServiceJobTests
{
    static Dictionary<string, string> Settings(params string[] pairs)
    {
        var settings = new Dictionary<string, string>();
        for (int i = 0; i < pairs.Length; i += 2) settings[pairs[i]] = pairs[i + 1];
        return settings;
    }

    static Reply AskOverUdp(ServiceHarness s, string address, string name, int type)
    {
        byte[] query = ServiceHarness.Query(name, type);
        s.Client.Send(query, query.Length, new IPEndPoint(IPAddress.Parse(address), 53));
        return ServiceHarness.Receive(s.Client);
    }

    [Fact]
    public void StartedServiceAnswersOnItsListener()
    {
        using (var s = new ServiceHarness(Settings("ListenIPList", "127.0.0.77")))
        {
            s.Start();
            Assert.Equal("www.example.com 1 127.0.0.12", AskOverUdp(s, "127.0.0.77", "www.example.com", 1).Records.Single());
            s.Client.Send(new byte[] { 1, 2, 3 }, 3, new IPEndPoint(IPAddress.Parse("127.0.0.77"), 53));
            Assert.NotNull(AskOverUdp(s, "127.0.0.77", "example.com", 15));
            s.Stop();
            Assert.Null(AskOverUdp(s, "127.0.0.77", "www.example.com", 1));
        }
    }

    [Fact]
    public void RunningServiceReloadsAChangedZone()
    {
        using (var s = new ServiceHarness(Settings("ListenIPList", "127.0.0.78", "ReloadSeconds", "1")))
        {
            s.Start();
            s.logger.ExecuteSqlCommand("UPDATE rr SET data = '127.0.0.99' WHERE name = 'www'; UPDATE soa SET serial = serial + 1 WHERE id = 1");
            Thread.Sleep(2500);
            Assert.Equal("www.example.com 1 127.0.0.99", AskOverUdp(s, "127.0.0.78", "www.example.com", 1).Records.Single());
            Assert.Equal("1", s.logger.GetDataTable("SELECT COUNT(*) AS n FROM dns_sync WHERE zone = 1 AND serial = 2024010102").Rows[0]["n"].ToString());
            s.Stop();
        }
    }

    [Fact]
    public void LogsAndPacketDumpsAreWrittenWhenSwitchedOn()
    {
        using (var s = new ServiceHarness(Settings("DumpPackets", "1", "DailyLog", "1", "ActivityLog", "1")))
        {
            s.Synchronize(true);
            s.Ask("www.example.com", 1);
            Assert.Contains("Loaded zone 0.0.127.in-addr.arpa", s.Log("activity.txt"));
            Assert.Contains("Question www.example.com type 1 class 1", s.Log("log_" + DateTime.Today.Year + "_" + DateTime.Today.Month + "_" + DateTime.Today.Day + ".txt"));
            Assert.Contains("Zone found: example.com", s.Log("exception.txt"));
        }
    }

    [Fact]
    public void NonAsciiZoneAnswersToItsPunycodeName()
    {
        using (var s = new ServiceHarness(Settings("IDN", "1")))
        {
            s.logger.ExecuteSqlCommand("INSERT INTO soa (id, origin, ns, mbox) VALUES (3, 'bücher.example', 'ns1.example.com', 'hostmaster.example.com');"
                + "INSERT INTO rr (id, zone, name, type, data) VALUES (20, 3, 'www', 'A', '127.0.0.50')");
            s.Synchronize(true);
            Assert.Equal("www.xn--bcher-kva.example 1 127.0.0.50", s.Ask("www.xn--bcher-kva.example", 1).Records.Single());
        }
    }

    // An upstream resolver on 127.0.0.53:5300 that answers every A query with 127.0.0.88, TTL 1, and counts the queries
    class Upstream : IDisposable
    {
        public int Queries;
        readonly UdpClient socket = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.53"), 5300));
        public Upstream()
        {
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        byte[] q = socket.Receive(ref from);
                        Queries++;
                        var r = q.Concat(new byte[] { 0xC0, 12, 0, 1, 0, 1, 0, 0, 0, 1, 0, 4, 127, 0, 0, 88 }).ToArray();
                        r[2] = 0x81; r[3] = 0x80; r[7] = 1;
                        socket.Send(r, r.Length, from);
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }
        public void Dispose() { socket.Close(); }
    }

    [Fact]
    public void OtherNamesAreForwardedAndCachedForTheirTtl()
    {
        using (var upstream = new Upstream())
        using (var s = new ServiceHarness(Settings("Forwarder", "127.0.0.53", "ForwarderPort", "5300")))
        {
            s.Synchronize(true);
            Assert.Equal("elsewhere.org 1 127.0.0.88", s.Ask("elsewhere.org", 1).Records.Single());
            Assert.Equal("elsewhere.org 1 127.0.0.88", s.Ask("elsewhere.org", 1).Records.Single());
            Assert.Equal(1, upstream.Queries);
            Thread.Sleep(1500);
            Assert.NotNull(s.Ask("elsewhere.org", 1));
            Assert.Equal(2, upstream.Queries);
        }
    }

    [Fact]
    public void WithoutAnUpstreamAnswerThereIsNoReply()
    {
        using (var s = new ServiceHarness(Settings("Forwarder", "127.0.0.54", "ForwarderPort", "5300")))
        {
            s.Synchronize(true);
            Assert.Null(s.Ask("elsewhere.org", 1));
            Assert.NotNull(s.Ask("www.example.com", 1));
        }
    }

    static string[] Addresses(Reply reply) { return reply.Records.Select(r => r.Split(' ')[2]).OrderBy(a => a).ToArray(); }

    [Fact]
    public void ProbesLeaveOutTheRecordsOfADeadServerUntilItIsBack()
    {
        var alive = new TcpListener(IPAddress.Parse("127.0.0.31"), 5331);
        alive.Start();
        using (var s = new ServiceHarness(Settings("Probe", "1")))
        {
            s.logger.ExecuteSqlCommand("INSERT INTO servers (address, port) VALUES ('127.0.0.31', 5331); INSERT INTO servers (address, port) VALUES ('127.0.0.32', 5332);"
                + "INSERT INTO rr (id, zone, name, type, data) VALUES (30, 1, 'lb', 'A', '127.0.0.31'); INSERT INTO rr (id, zone, name, type, data) VALUES (31, 1, 'lb', 'A', '127.0.0.32')");
            s.Synchronize(true);
            var probe = new Thread(s.ProbeHosts) { IsBackground = true };
            probe.Start();
            for (int i = 0; i < 30 && s.failedServers.Count == 0; i++) Thread.Sleep(100);
            Assert.Equal(new[] { "127.0.0.31" }, Addresses(s.Ask("lb.example.com", 1)));
            var back = new TcpListener(IPAddress.Parse("127.0.0.32"), 5332);
            back.Start();
            for (int i = 0; i < 80 && s.failedServers.Count > 0; i++) Thread.Sleep(100);
            Assert.Empty(s.failedServers);
            s.hostEntries2.Clear();
            Assert.Equal(new[] { "127.0.0.31", "127.0.0.32" }, Addresses(s.Ask("lb.example.com", 1)));
            s.failedServers.Add("127.0.0.31");
            s.failedServers.Add("127.0.0.32");
            probe.Abort();
            Assert.Single(s.Ask("lb.example.com", 1).Records);
            back.Stop();
        }
        alive.Stop();
    }

    [Fact]
    public void WeightsPickAmongTheRecordsOfAName()
    {
        using (var s = new ServiceHarness())
        {
            s.logger.ExecuteSqlCommand("INSERT INTO rr (id, zone, name, type, data) VALUES (30, 1, 'lb', 'A', '127.0.0.31'); INSERT INTO rr (id, zone, name, type, data) VALUES (31, 1, 'lb', 'A', '127.0.0.32')");
            s.Synchronize(true);
            s.hostEntries2["127.0.0.31"] = "0";
            s.hostEntries2["127.0.0.32"] = "3";
            for (int i = 0; i < 5; i++)
                Assert.Equal(new[] { "127.0.0.32" }, Addresses(s.Ask("lb.example.com", 1)));
        }
    }

    [Fact]
    public void ProbeReadsTheWeightsOfTheNameServerTable()
    {
        using (var s = new ServiceHarness())
        {
            s.logger.ExecuteSqlCommand("INSERT INTO servers (address, port, weight) VALUES ('127.0.0.31', 5331, 7)");
            var probe = new Thread(s.ProbeHosts) { IsBackground = true };
            probe.Start();
            for (int i = 0; i < 30 && s.failedServers.Count == 0; i++) Thread.Sleep(100);
            probe.Abort();
            Assert.Equal("7", s.hostEntries2["127.0.0.31"]);
            Assert.Contains("127.0.0.31", s.failedServers.Cast<string>());
        }
    }

    [Fact]
    public void ClientsInAMappedSubnetGetTheirView()
    {
        using (var s = new ServiceHarness())
        {
            s.logger.ExecuteSqlCommand("INSERT INTO rr (id, zone, name, type, data, view) VALUES (40, 1, 'v', 'A', '127.0.0.41', 0); INSERT INTO rr (id, zone, name, type, data, view) VALUES (41, 1, 'v', 'A', '127.0.0.42', 1);"
                + "INSERT INTO subnets (subnet, masklen, view) VALUES ('127.0.0.0', 31, 1)");
            s.Synchronize(true);
            s.LoadHostEntries();
            Assert.Equal(new[] { "127.0.0.42" }, Addresses(s.Ask("v.example.com", 1)));
            s.logger.ExecuteSqlCommand("UPDATE subnets SET subnet = '127.0.0.2'");
            s.LoadHostEntries();
            Assert.Equal(new[] { "127.0.0.41" }, Addresses(s.Ask("v.example.com", 1)));
        }
    }

    [Fact]
    public void IcmpEchoToLoopbackComesBack()
    {
        var client = new DnsClient();
        Assert.True(client.Send("127.0.0.1", 4321, 77));
        var receive = System.Threading.Tasks.Task.Run(() => client.BeginReceive());
        Assert.True(receive.Wait(3000) && receive.Result);
        client.Close2();
    }
}
