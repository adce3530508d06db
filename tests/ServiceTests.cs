using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BrataBex;
using Xunit;

public class ServiceTests
{
    [Fact]
    public void DnsManagerRunsSqlOnTheStandIn()
    {
        using (var s = new ServiceHarness())
        {
            var table = s.logger.GetDataTable("SELECT origin, serial FROM soa ORDER BY id");
            Assert.Equal("example.com", table.Rows[0]["origin"].ToString());
            Assert.Equal("2024010101", table.Rows[0]["serial"].ToString());
            Assert.Equal(2, s.logger.ExecuteSqlCommand("UPDATE soa SET refresh = 7200"));
            var error = Assert.ThrowsAny<Exception>(() => s.logger.ExecuteSqlCommand("UPDATE nosuchtable SET x = 1"));
            Assert.Contains("nosuchtable", error.Message);
        }
    }

    [Fact]
    public void FullLoadFillsTheZonesWithNumericTypes()
    {
        using (var s = new ServiceHarness())
        {
            s.Synchronize(true);
            var zone = (ZoneCacheEntry)s.hostTable["example.com"];
            Assert.Equal("ns1.example.com", zone.Texts.Subtitle);
            Assert.Equal("3600", zone.Texts.Footer);
            var types = zone.Records.Cast<MessageTemplate>().Select(r => r.Detail + " " + r.Reason + " " + r.Source).ToList();
            Assert.Contains("example.com 15 mail.example.com", types);
            Assert.Contains("ftp.example.com 5 www.example.com", types);
            Assert.Contains("*.example.com 1 127.0.0.14", types);
            Assert.NotNull(s.hostTable["0.0.127.in-addr.arpa"]);
        }
    }

    [Fact]
    public void IncrementalLoadTakesOnlyTheChangedZoneOnce()
    {
        using (var s = new ServiceHarness())
        {
            s.Synchronize(true);
            s.logger.ExecuteSqlCommand("UPDATE rr SET data = '127.0.0.99' WHERE name = 'www'; UPDATE rr SET data = 'x.example.com' WHERE id = 11");
            s.logger.ExecuteSqlCommand("UPDATE soa SET serial = serial + 1 WHERE id = 1");
            s.Synchronize(false);
            Assert.Equal("127.0.0.99", s.Ask("www.example.com", 1).Records.Single().Split(' ')[2]);
            Assert.Equal("www.example.com", ((MessageTemplate)((ZoneCacheEntry)s.hostTable["0.0.127.in-addr.arpa"]).Records[1]).Source);
            s.hostTable.Remove("example.com");
            s.Synchronize(false);
            Assert.Null(s.hostTable["example.com"]);
        }
    }

    [Fact]
    public void ZonesOutOfTheirValidityAreLeftOut()
    {
        using (var s = new ServiceHarness())
        {
            s.logger.ExecuteSqlCommand("UPDATE soa SET valid_until = '2001-01-01' WHERE id = 2; UPDATE soa SET valid_from = '2999-01-01' WHERE id = 1");
            s.Synchronize(true);
            Assert.Empty(s.hostTable);
        }
    }

    [Fact]
    public void AnUnregisteredServiceLoadsAtMostItsLimit()
    {
        using (var s = new ServiceHarness(new Dictionary<string, string> { { "RegKey", "made-up" }, { "RegUser", "someone" } }))
        {
            Assert.Equal(50, s.retryLimit);
            for (int i = 0; i < 60; i++)
                s.logger.ExecuteSqlCommand("INSERT INTO rr (id, zone, name, type, data) VALUES (" + (100 + i) + ", 1, 'h" + i + "', 'A', '127.0.1." + i + "')");
            s.Synchronize(true);
            int loaded = s.hostTable.Values.Cast<ZoneCacheEntry>().Sum(z => z.Records.Count);
            Assert.InRange(loaded, 1, 51);
        }
    }

    public static IEnumerable<object[]> Answers = new[]
    {
        new object[] { "www.example.com", 1, "www.example.com 1 127.0.0.12" },
        new object[] { "example.com", 15, "example.com 15 10 mail.example.com" },
        new object[] { "example.com", 2, "example.com 2 ns1.example.com|ns1.example.com 1 127.0.0.10" },
        new object[] { "ftp.example.com", 5, "ftp.example.com 5 www.example.com" },
        new object[] { "ftp.example.com", 1, "ftp.example.com 5 www.example.com|www.example.com 1 127.0.0.12" },
        new object[] { "example.com", 16, "example.com 16 v=spf1 mx -all" },
        new object[] { "12.0.0.127.in-addr.arpa", 12, "12.0.0.127.in-addr.arpa 12 www.example.com" },
        new object[] { "example.com", 6, "example.com 6 ns1.example.com hostmaster.example.com 2024010101 3600 600 604800 300" },
        new object[] { "anything.example.com", 1, "anything.example.com 1 127.0.0.14" },
        new object[] { "a.b.example.com", 1, "example.com 2 ns1.example.com" },
    };

    [Theory, MemberData(nameof(Answers))]
    public void AnswersFromItsZones(string name, int type, string expected)
    {
        using (var s = new ServiceHarness())
        {
            s.logger.ExecuteSqlCommand("DELETE FROM rr WHERE name = '*' AND " + (name.StartsWith("a.b") ? "1 = 1" : "1 = 0"));
            s.Synchronize(true);
            var reply = s.Ask(name, type);
            Assert.Equal(0x8580, reply.Flags);
            Assert.Equal(expected.Split('|').OrderBy(x => x), reply.Records.OrderBy(x => x));
        }
    }

    [Fact]
    public void AnyQueryGivesEveryRecordOfTheZone()
    {
        using (var s = new ServiceHarness())
        {
            s.Synchronize(true);
            var reply = s.Ask("example.com", 255);
            Assert.Equal(9, reply.Answers + reply.Authority);
            Assert.Contains("example.com 16 v=spf1 mx -all", reply.Records);
        }
    }

    [Fact]
    public void QueriesItCannotAnswerGetNoReply()
    {
        using (var s = new ServiceHarness())
        {
            s.Synchronize(true);
            Assert.Null(s.Ask("www.example.com", 33));
            Assert.Null(s.Ask(ServiceHarness.Query("www.example.com", 1, questions: 2)));
        }
    }

    public static IEnumerable<object[]> Classified = new[]
    {
        new object[] { ServiceHarness.Query("www.example.com", 1).Concat(new byte[600]).ToArray(), WorkerStage.Refused },
        new object[] { ServiceHarness.Query("a", 1), WorkerStage.NotImplemented },
        new object[] { ServiceHarness.Query("www.example.com", 99), WorkerStage.Refused },
        new object[] { ServiceHarness.Query("www.example.com", 1, questions: 0), WorkerStage.NotImplemented },
        new object[] { ServiceHarness.Query("www.example.com", 1).Select((b, i) => i == 7 ? (byte)1 : b).ToArray(), WorkerStage.NotImplemented },
        new object[] { ServiceHarness.Query("www.example.com", 28), WorkerStage.NoError },
    };

    [Theory, MemberData(nameof(Classified))]
    public void ClassifyRecordSortsOutBadQueries(byte[] datagram, WorkerStage stage)
    {
        var service = new DnsService { logger = new DnsManager() };
        var query = new DnsServer { RecvBuffer = datagram };
        service.ClassifyRecord(query);
        Assert.Equal(stage, query.Transport);
    }
}
