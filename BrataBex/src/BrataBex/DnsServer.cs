using System.Collections;
using System.Net;

namespace BrataBex
{
	/// <summary>
	/// The state of one query: the datagram received, the reply being written and what was found for it.
	/// </summary>
	public class DnsServer
	{
		/// <summary>
		/// Both buffers are fixed at 512 bytes, so every read and write position must stay below
		/// that length.
		/// </summary>
		public byte[] RecvBuffer = new byte[512];
		public byte[] SendBuffer = new byte[512];
		public int ReadPosition = 0;
		public int WritePosition = 0;
		/// <summary>
		/// Starts as Idle; LookupRecords moves it to Forward, Answered or NotFound.
		/// </summary>
		public WorkerStage Outcome = WorkerStage.Idle;

		// answer records (MessageTemplate) and SOA answers (TextResources)
		public ArrayList Answers = new ArrayList();
		public ArrayList SoaAnswers = new ArrayList();

		// names written to the reply and their offsets, for compression
		public ArrayList WrittenNames = new ArrayList();
		/// <summary>
		/// Kept in step with WrittenNames: the entry at an index here is the offset of the name at
		/// the same index there.
		/// </summary>
		public ArrayList WrittenOffsets = new ArrayList();

		// the question as read
		public QueryOptions Question = new QueryOptions();

		// the header
		public int Id = 0;
		public int Flags = 0;
		public int QuestionCount = 0;
		public int AnswerCount = 0;
		public int AuthorityCount = 0;
		public int AdditionalCount = 0;

		// the question written back in the reply
		public string ReplyName = "";
		public int ReplyType = 0;
		public int ReplyClass = 0;

		public IPEndPoint ClientEndPoint = null;
		public IPEndPoint RemoteEndPoint = null;
		public int ListenerIndex = 0;
		public int View = 0;
		public bool WriteFailed = false;
		public int CacheTtl = 0;
		public string HostLabel = "";
		public object Connection = null;
		public int FailureCount = 0;
		public string QueryName = "";
	}

	public class QueryOptions
	{
		public string Name = "";
		public int Type = 0;
		public int Class = 0;
	}
}
