using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Threading;

namespace BrataBex
{
	public partial class DnsService : ServiceBase
	{
		public DnsManager logger;
		/// <summary>
		/// Shared by all listener threads and the reload thread, hence synchronized.
		/// </summary>
		public Hashtable hostTable = Hashtable.Synchronized(new Hashtable());
		public ArrayList subnets = new ArrayList();
		public Hashtable serverWeights = new Hashtable();
		public ArrayList failedServers = ArrayList.Synchronized(new ArrayList());
		public ArrayList forwarders = new ArrayList();
		public ArrayList cacheEntries = new ArrayList();
		public UdpClient[] listeners = new UdpClient[0];
		public Thread[] listenerThreads = new Thread[0];
		public string[] addresses = new string[0];
		public int listenerCount = 0;
		// records loaded at most while the service is not registered
		public int retryLimit = 50;
		public Thread reloadThread;
		public Thread hostProbeThread;

		// settings (fenvirex_dns\servers.xml)
		public string Domain = "";			// ListenOn: the one machine address to listen on, or empty for all
		public string DomainName = "";		// ListenMode: the mode that StartListeners and ResolveRecord compare
		public string TimeoutText = "";		// ListenList: addresses, comma separated
		public string ListenAddress = "";	// RegUser
		public string Hostname = "";		// RegHost
		public string ExpiryDate = "";		// RegExpiry
		public string Directory = "";		// RegKey
		public string AccountName = "";		// Account
		public string Idn = "";			// IDN: the switch for Punycode zone names
		public string DatabaseType = "";	// Type: 2 Access file, else SQL Server
		public string DumpPackets = "";	// DumpPackets: the switch for reply dumps
		public bool ProbeEnabled = false;	// Probe: 1 starts ProbeHosts
		public string Forwarder = "";		// Forwarder: upstream resolver for other names
		public int ForwarderPort = 53;		// ForwarderPort
		public int ReloadSeconds = 60;		// ReloadSeconds: interval of the incremental load

		public DnsService()
		{
			ServiceName = "MyDNSIP";
		}

		public static void Main()
		{
			ServiceBase.Run(new DnsService());
		}

		public void LoadSettings()
		{
			logger = new DnsManager();
			Domain = logger.GetConfigValue("ListenOn");
			DomainName = logger.GetConfigValue("ListenMode");
			TimeoutText = logger.GetConfigValue("ListenList");
			ListenAddress = logger.GetConfigValue("RegUser");
			Hostname = logger.GetConfigValue("RegHost");
			ExpiryDate = logger.GetConfigValue("RegExpiry");
			Directory = logger.GetConfigValue("RegKey");
			AccountName = logger.GetConfigValue("Account");
			Idn = logger.GetConfigValue("IDN");
			DatabaseType = logger.DatabaseProvider;
			DumpPackets = logger.GetConfigValue("DumpPackets");
			ProbeEnabled = logger.GetConfigValue("Probe") == "1";
			Forwarder = logger.GetConfigValue("Forwarder");
			if (logger.GetConfigValue("ForwarderPort") != "")
				ForwarderPort = Convert.ToInt32(logger.GetConfigValue("ForwarderPort"));
			if (logger.GetConfigValue("ReloadSeconds") != "")
				ReloadSeconds = Convert.ToInt32(logger.GetConfigValue("ReloadSeconds"));
			// the key, then the signed status file: without both the record limit stays
			if (ResolveRecord() && EnsureUpdated())
				retryLimit = int.MaxValue;
			else
				logger.WriteActivityLog("Not registered: at most " + retryLimit + " records are loaded.");
		}

		protected override void OnStart(string[] args)
		{
			// Settings come first because Synchronize reads DatabaseType, Idn and retryLimit.
			// Zones and subnets load before the listeners start, so the first query already finds
			// them.
			LoadSettings();
			Synchronize(true);
			LoadSubnets();
			StartListeners();
		}

		protected override void OnStop()
		{
			if (reloadThread != null)
				reloadThread.Abort();
			if (hostProbeThread != null)
				hostProbeThread.Abort();
			// Closing a socket makes its blocked Receive throw ObjectDisposedException, which ends
			// that ReceiveLoop.
			for (int i = 0; i < listeners.Length; i++)
			{
				if (listeners[i] != null)
					listeners[i].Close();
			}
		}

		public void ReloadLoop()
		{
			while (true)
			{
				// Sleeps before each pass because OnStart already did the full load; the interval
				// counts from the end of the previous pass.
				Thread.Sleep(TimeSpan.FromSeconds(ReloadSeconds));
				Synchronize(false);
			}
		}

		public void ReceiveLoop()
		{
			// The listener is chosen from listenerCount as read when the thread starts, so
			// listenerCount must name this thread's socket until then.
			int index = listenerCount;
			UdpClient listener = listeners[index];
			while (true)
			{
				IPEndPoint client = new IPEndPoint(IPAddress.Any, 0);
				byte[] datagram;
				try
				{
					datagram = listener.Receive(ref client);
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				catch (SocketException)
				{
					// A failed receive drops only that datagram; the listener keeps running.
					continue;
				}
				try
				{
					DnsServer query = new DnsServer();
					query.RecvBuffer = datagram;
					query.ClientEndPoint = client;
					query.ListenerIndex = index;
					// -1 means no view until a subnet match sets one.
					query.View = -1;
					AnswerQuery(query);
					if (query.Outcome == WorkerStage.Forward)
						ForwardQuery(query);
				}
				catch (Exception ex)
				{
					// Caught per query, so one bad packet does not end the listener thread.
					logger.WriteExceptionLog("query from " + client + ": " + ex.Message + "\r\n");
				}
			}
		}

		// Asks the upstream resolver, keeps its records in hostTable until their TTL ends and answers the client
		public void ForwardQuery(DnsServer query)
		{
			// Without a forwarder the query gets no reply here.
			if (Forwarder == "")
				return;
			WriteQuery(query, query.ReplyName, query.ReplyType);
			UdpClient upstream = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
			try
			{
				// After 3000 ms without an answer, Receive throws SocketException, which is logged
				// below and no reply is sent.
				upstream.Client.ReceiveTimeout = 3000;
				// only the forwarder's answer to this query's id is taken
				upstream.Connect(new IPEndPoint(IPAddress.Parse(Forwarder), ForwarderPort));
				upstream.Send(query.SendBuffer, query.WritePosition);
				IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
				byte[] answer;
				// Datagrams shorter than two bytes or carrying another id are dropped, and the
				// wait starts again.
				do
					answer = upstream.Receive(ref from);
				while (answer.Length < 2 || answer[0] != query.SendBuffer[0] || answer[1] != query.SendBuffer[1]);
				query.SendBuffer = answer;
			}
			catch (SocketException ex)
			{
				// Only socket errors end here. A Forwarder that IPAddress.Parse rejects throws
				// FormatException up to ReceiveLoop's catch.
				logger.WriteExceptionLog("no answer from " + Forwarder + " for " + query.ReplyName + ": " + ex.Message + "\r\n");
				return;
			}
			finally
			{
				upstream.Close();
			}
			query.Answers.Clear();
			ParseMessage(query);
			if (query.Answers.Count > 0)
			{
				ZoneCacheEntry cached = new ZoneCacheEntry();
				// The cache lives as long as the shortest TTL: TTLs of 300 and 60 expire it after
				// 60 seconds.
				long ttl = long.MaxValue;
				foreach (MessageTemplate record in query.Answers)
				{
					cached.Records.Add(record);
					ttl = Math.Min(ttl, Convert.ToInt64(record.Ttl));
				}
				cached.Expires = DateTime.Now.AddSeconds(ttl);
				// Keyed by type and name, so each type of a name is cached separately.
				hostTable[StringDecoder.Decode("", 277412950) + query.ReplyType + StringDecoder.Decode("", 1150594131) + query.ReplyName] = cached;
			}
			// The client gets this server's encoding of the parsed records, not the upstream
			// bytes.
			DnsServer reply = new DnsServer();
			logger.CopyFrom(reply, query);
			WriteResponse(reply);
			SendResponse(reply);
		}
	}
}
