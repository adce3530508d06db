using System.Collections;
using System.Net;

namespace BrataBex
{
	/// <summary>
	/// The state of one query: the datagram received, the reply being written and what was found for it.
	/// </summary>
	public class DnsServer
	{
		public byte[] RecvBuffer = new byte[512];
		public byte[] SendBuffer = new byte[512];
		public int ReadPosition = 0;
		public int WritePosition = 0;
		public WorkerStage Transport = WorkerStage.Idle;

		// answer records (MessageTemplate) and SOA answers (TextResources)
		public ArrayList Zones = new ArrayList();
		public ArrayList Clients = new ArrayList();

		// names written to the reply and their offsets, for compression
		public ArrayList PendingQueries = new ArrayList();
		public ArrayList Responses = new ArrayList();

		// the question: name, type and class
		public QueryOptions ListenerOptions = new QueryOptions();

		// the header: id, flags, counts
		public int ProtocolVersion = 0;
		public int ThreadCount = 0;
		public int ErrorCode = 0;
		public int RetryCount = 0;
		public int ByteOffset = 0;
		public int BufferIndex = 0;

		// the question written back: name, type, class
		public string LastError = "";
		public int Ttl = 0;
		public int Generation = 0;

		public IPEndPoint LocalEndPoint = null;
		public IPEndPoint RemoteEndPoint = null;
		public int MaxConnections = 0;
		public int SocketTimeout = 0;
		public bool IsListening = false;
		public int CacheTtl = 0;
		public string HostLabel = "";
		public object Connection = null;
		public int FailureCount = 0;
		public string QueryName = "";
	}

	public class QueryOptions
	{
		public string Address = "";
		public int Workers = 0;
		public int Backlog = 0;
	}
}
