using System.Collections.Generic;
using System.Linq;
using System.Text;
using BrataBex;
using Xunit;

public class ServiceTests
{
    // A query as a resolver sends it
    static byte[] Query(string name, int type, int questions = 1)
    {
        var q = new List<byte> { 0x12, 0x34, 1, 0, 0, (byte)questions, 0, 0, 0, 0, 0, 0 };
        foreach (string label in name.Split('.'))
        {
            q.Add((byte)label.Length);
            q.AddRange(Encoding.ASCII.GetBytes(label));
        }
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
    public void ClassifyRecordSortsOutBadQueries(byte[] datagram, WorkerStage stage)
    {
        var service = new DnsService { logger = new DnsManager() };
        var query = new DnsServer { RecvBuffer = datagram };
        service.ClassifyRecord(query);
        Assert.Equal(stage, query.Transport);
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
