using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using BrataBex;
using Xunit;

public class ServiceTests
{
    // A query as a resolver sends it
    static byte[] Query(string name, int type, int questions = 1)
    {
        // Id 0x1234, recursion desired. Byte 5 is the low byte of the question count, so questions
        // must stay below 256.
        var q = new List<byte> { 0x12, 0x34, 1, 0, 0, (byte)questions, 0, 0, 0, 0, 0, 0 };
        foreach (string label in name.Split('.'))
        {
            q.Add((byte)label.Length);
            q.AddRange(Encoding.ASCII.GetBytes(label));
        }
        // The name ends with a zero byte, then the two-byte type and class 1.
        q.AddRange(new byte[] { 0, (byte)(type >> 8), (byte)type, 0, 1 });
        return q.ToArray();
    }

    public static IEnumerable<object[]> Classified = new[]
    {
        new object[] { Query("www.example.com", 1).Concat(new byte[600]).ToArray(), WorkerStage.Refused },
        new object[] { Query("a", 1), WorkerStage.NotImplemented },
        new object[] { Query("www.example.com", 99), WorkerStage.Refused },
        new object[] { Query("www.example.com", 1, questions: 0), WorkerStage.NotImplemented },
        new object[] { Query("www.example.com", 1).Select((b, i) => i == 7 ? (byte)1 : b).ToArray(), WorkerStage.NotImplemented },
        new object[] { Query("www.example.com", 28), WorkerStage.NoError },
    };

    [Theory, MemberData(nameof(Classified))]
    public void ClassifyQuerySortsOutBadQueries(byte[] datagram, WorkerStage stage)
    {
        var service = new DnsService { logger = new DnsManager() };
        var query = new DnsServer { RecvBuffer = datagram };
        service.ClassifyQuery(query);
        Assert.Equal(stage, query.Outcome);
    }

    static MessageTemplate Record(string name, string type, string data)
    {
        return new MessageTemplate { Name = name, Type = type, Data = data, Ttl = "3600" };
    }

    [Fact]
    public void AnyAnswersOnlyTheRecordsOfTheName()
    {
        var service = new DnsService { logger = new DnsManager() };
        var zone = new ZoneCacheEntry();
        zone.Soa.Origin = "example.com";
        zone.Records.Add(Record("www.example.com", "1", "127.0.0.12"));
        zone.Records.Add(Record("mail.example.com", "1", "127.0.0.13"));
        zone.Records.Add(Record("www.example.com", "16", "v=spf1 -all"));
        service.hostTable["example.com"] = zone;
        var query = new DnsServer();
        // 255 is the ANY type. Only the two www records may come back, in the order listed here.
        service.LookupRecords(query, 255, "www.example.com");
        Assert.Equal(WorkerStage.Answered, query.Outcome);
        Assert.Equal(new[] { "v=spf1 -all", "127.0.0.12" }, query.Answers.Cast<MessageTemplate>().Select(r => r.Data));
    }

    // A reply as the upstream resolver sends it: the question, then one A record with this TTL
    static byte[] Reply(byte[] query, int length, int ttl)
    {
        var reply = query.Take(length).ToList();
        reply[2] = 0x81; reply[3] = 0x80; reply[7] = 1;
        // Only the two low TTL bytes are filled in, so ttl must be below 65536.
        reply.AddRange(new byte[] { 0xC0, 12, 0, 1, 0, 1, 0, 0, (byte)(ttl >> 8), (byte)ttl, 0, 4, 127, 0, 0, 12 });
        return reply.ToArray();
    }

    [Fact]
    public void ForwardingCachesOnlyTheAnswerToItsQuery()
    {
        using (var upstream = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.161"), 5353)))
        using (var client = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.163"), 0)))
        {
            var service = new DnsService { logger = new DnsManager(), Forwarder = "127.0.0.161", ForwarderPort = 5353 };
            service.listeners = new[] { new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.162"), 0)) };
            var query = new DnsServer { Id = 0x1234, ReplyName = "www.example.org", ReplyType = 1, ReplyClass = 1, ClientEndPoint = (IPEndPoint)client.Client.LocalEndPoint };
            var resolver = Task.Run(() =>
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] q = upstream.Receive(ref from);
                // a late answer to an earlier query (another id) comes first
                byte[] stale = Reply(q, q.Length, 60);
                // Flipping the low id byte makes this reply belong to some other query. Its TTL of
                // 60 must never reach the cache.
                stale[1] ^= 0xFF;
                upstream.Send(stale, stale.Length, from);
                byte[] answer = Reply(q, q.Length, 300);
                upstream.Send(answer, answer.Length, from);
            });
            service.ForwardQuery(query);
            Assert.True(resolver.Wait(3000));
            var cached = service.hostTable.Values.Cast<ZoneCacheEntry>().Single();
            Assert.Equal("300", ((MessageTemplate)cached.Records[0]).Ttl);
            var sender = new IPEndPoint(IPAddress.Any, 0);
            // The reply reaches the client under the client's own id 0x1234.
            Assert.Equal(0x12, client.Receive(ref sender)[0]);
            service.listeners[0].Close();
        }
    }

    [Fact]
    public void IdnLabelsDecodeAndBadDigitsAreRefused()
    {
        Assert.Equal("m\u00fcnchen", Punycode.Decode("mnchen-3ya"));
        Assert.Equal("m\u00fcnchen", Punycode.Decode("mnchen-3YA"));
        // '!' is not a base-36 digit.
        Assert.Throws<Exception>(() => Punycode.Decode("mnchen-3y!"));
    }

    [Fact]
    public void SettingsCheckNumbersAndKeepOneCustomEntryAnAddress()
    {
        var manager = new DnsManager();
        var keys = new System.Collections.ArrayList { "Port", "Name" };
        var values = new System.Collections.ArrayList { "53", "abc" };
        Assert.Equal("53", manager.GetValidatedValue(keys, values, "Port", ServiceStatus.Active, ServiceMode.Ready));
        Assert.Throws<Exception>(() => manager.GetValidatedValue(keys, values, "Name", ServiceStatus.Active, ServiceMode.Ready));

        manager.CustomConfigFilePath = Path.GetTempFileName();
        File.WriteAllText(manager.CustomConfigFilePath, "<settings_custom><settings_custom>" +
            "<host ip=\"127.0.0.9\" port=\"5353\" username=\"a\" /><host ip=\"127.0.0.9\" port=\"5354\" username=\"b\" />" +
            "</settings_custom></settings_custom>");
        manager.LoadConfiguration();
        // Loading twice must still leave one entry per address, and the later host line wins.
        manager.LoadConfiguration();
        File.Delete(manager.CustomConfigFilePath);
        Assert.Equal("5354", manager.GetCustomSetting("127.0.0.9"));
    }

    [Fact]
    public void IcmpEchoToLoopbackComesBack()
    {
        var client = new DnsClient();
        Assert.True(client.Send("127.0.0.1", 4321, 77));
        var receive = Task.Run(() => client.BeginReceive());
        Assert.True(receive.Wait(3000) && receive.Result);
        // no further reply: the wait ends, unanswered
        receive = Task.Run(() => client.BeginReceive());
        // The wait for a reply that never comes must end by itself, unanswered.
        Assert.True(receive.Wait(10000) && !receive.Result);
        // the socket closed while waiting: the wait ends at once
        receive = Task.Run(() => client.BeginReceive());
        System.Threading.Thread.Sleep(300);
        client.Close();
        Assert.True(receive.Wait(2000) && !receive.Result);
    }
}
