/*
 * Implements the network side of a DNS service: decoding a DNS message's questions and
 * answer/authority records, binding one UDP listener on port 53 per chosen address, probing
 * upstream servers over TCP, and loading subnet entries from a table. StartListeners is the entry
 * point: it starts a reload thread, an optional ProbeHosts thread and one ReceiveLoop thread per
 * address. ProbeHosts keeps failedServers current by adding and removing addresses. ParseMessage
 * fills the reply fields and Answers list of the DnsServer object it is handed. LoadSubnets
 * rebuilds the shared subnets list.
 */
using System;
using System.Collections;
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Text;
using System.Threading;

namespace BrataBex
{
	public partial class DnsService : ServiceBase
	{
		/// <summary>
		/// Decodes the packet held in SendBuffer. Each header count is a big-endian 16-bit field,
		/// and ReadDnsName returns the offset just past the name it reads. Every HasBytes failure
		/// returns at once, keeping any records already added.
		/// </summary>
		private void ParseMessage(DnsServer message)
		{
			byte[] packet = message.SendBuffer;

			if (!HasBytes(packet, 0, 12))
				return;

			int id = (packet[0] & 0xff) << 8 | packet[1] & 0xff;
			int flags = (packet[2] & 0xff) << 8 | packet[3] & 0xff;
			int questionCount = (packet[4] & 0xff) << 8 | packet[5] & 0xff;
			int anscount = (packet[6] & 0xff) << 8 | packet[7] & 0xff;
			int nscount = (packet[8] & 0xff) << 8 | packet[9] & 0xff;
			int additionalCount = (packet[10] & 0xff) << 8 | packet[11] & 0xff;

			int cur = 12;

			// Each question overwrites ReplyName, ReplyType and ReplyClass, so with several
			// questions the last one wins.
			for (int question = 0; question < questionCount; question++)
			{
				string qname = "";
				cur = ReadDnsName(packet, cur, packet.Length, out qname);

				if (!HasBytes(packet, cur, 4))
					return;

				int qtype = (packet[cur++] & 0xff) << 8 | packet[cur++] & 0xff;
				int qclass = (packet[cur++] & 0xff) << 8 | packet[cur++] & 0xff;

				message.ReplyName = qname.ToString();
				message.ReplyType = qtype;
				message.ReplyClass = qclass;
			}

			// Answer and authority records are read together. Records counted in the additional
			// section are not read.
			for (int answer = 0; answer < anscount + nscount; answer++)
			{
				string rname = "";
				cur = ReadDnsName(packet, cur, packet.Length, out rname);

				if (!HasBytes(packet, cur, 10))
					return;

				int rtype = (packet[cur++] & 0xff) << 8 | packet[cur++] & 0xff;
				int rclass = (packet[cur++] & 0xff) << 8 | packet[cur++] & 0xff;

				// The uint cast keeps TTLs of 2^31 or more positive. For example, bytes FF FF FF
				// FF give 4294967295 rather than -1, and 00 00 0E 10 gives 3600.
				long ttl = (uint)((packet[cur++] & 0xff) << 24 | (packet[cur++] & 0xff) << 16 | (packet[cur++] & 0xff) << 8 | packet[cur++] & 0xff);

				int rdlength = (packet[cur++] & 0xff) << 8 | packet[cur++] & 0xff;

				if (!HasBytes(packet, cur, rdlength))
					return;

				// A value of -1 marks records that are not MX. It is stored as the string "-1" in
				// Preference.
				int preference = -1;
				string rdata = "";

				// MX record: a 16-bit preference followed by a domain name.
				if (rtype == 15)
				{
					if (!HasBytes(packet, cur, 2))
						return;
					preference = (packet[cur++] & 0xff) << 8 | packet[cur++] & 0xff;
					cur = ReadDnsName(packet, cur, packet.Length, out rdata);
				}
				else if (rtype == 1)
				{
					if (!HasBytes(packet, cur, 4))
						return;
					int b1 = packet[cur++] & 0xff;
					int b2 = packet[cur++] & 0xff;
					int b3 = packet[cur++] & 0xff;
					int b4 = packet[cur++] & 0xff;

					string[] parts = new string[7];
					parts[0] = b1.ToString();
					parts[1] = StringDecoder.Decode("", 705024686);
					parts[2] = b2.ToString();
					parts[3] = StringDecoder.Decode("", 1844516147);
					parts[4] = b3.ToString();
					parts[5] = StringDecoder.Decode("", 1139982996);
					parts[6] = b4.ToString();
					rdata = string.Concat(parts);
				}
				else if (rtype == 5 || rtype == 2 || rtype == 12)
				{
					cur = ReadDnsName(packet, cur, packet.Length, out rdata);
				}
				else if (rtype == 6)
				{
					cur = ReadDnsName(packet, cur, packet.Length, out rdata);
					string mbox = "";
					cur = ReadDnsName(packet, cur, packet.Length, out mbox);
					rdata = string.Concat(rdata, StringDecoder.Decode("", 948594640), mbox);

					if (!HasBytes(packet, cur, 20))
						return;

					long serial = (uint)((packet[cur++] & 0xff) << 24 | (packet[cur++] & 0xff) << 16 | (packet[cur++] & 0xff) << 8 | packet[cur++] & 0xff);
					long refresh = (uint)((packet[cur++] & 0xff) << 24 | (packet[cur++] & 0xff) << 16 | (packet[cur++] & 0xff) << 8 | packet[cur++] & 0xff);
					long retry = (uint)((packet[cur++] & 0xff) << 24 | (packet[cur++] & 0xff) << 16 | (packet[cur++] & 0xff) << 8 | packet[cur++] & 0xff);
					long expire = (uint)((packet[cur++] & 0xff) << 24 | (packet[cur++] & 0xff) << 16 | (packet[cur++] & 0xff) << 8 | packet[cur++] & 0xff);
					long minimum = (uint)((packet[cur++] & 0xff) << 24 | (packet[cur++] & 0xff) << 16 | (packet[cur++] & 0xff) << 8 | packet[cur++] & 0xff);

					string[] parts = new string[11];
					parts[0] = rdata;
					parts[1] = StringDecoder.Decode("", 1522280948);
					parts[2] = serial.ToString();
					parts[3] = StringDecoder.Decode("", 1605307776);
					parts[4] = refresh.ToString();
					parts[5] = StringDecoder.Decode("", 206611055);
					parts[6] = retry.ToString();
					parts[7] = StringDecoder.Decode("", 806929639);
					parts[8] = expire.ToString();
					parts[9] = StringDecoder.Decode("", 964486217);
					parts[10] = minimum.ToString();
					rdata = string.Concat(parts);
				}
				else
				{
					// Any other type is kept as the raw rdlength bytes decoded as ASCII.
					rdata = Encoding.ASCII.GetString(packet, cur, rdlength);
					cur += rdlength;
				}

				MessageTemplate record = new MessageTemplate();
				record.Name = rname.ToString();
				record.Data = rdata.ToString();
				record.Preference = preference.ToString();
				record.Ttl = ttl.ToString();
				record.Type = rtype.ToString();
				message.Answers.Add(record);
			}
		}

		private static bool HasBytes(byte[] packet, int offset, int count)
		{
			// The check is written as offset <= Length - count rather than offset + count <=
			// Length, so a large count cannot overflow. For example, with a 12-byte packet, offset
			// 0 and count 12 gives 0 <= 0, which is true.
			return offset >= 0 && count >= 0 && offset <= packet.Length - count;
		}

		public void StartListeners()
		{
			try
			{
				reloadThread = new Thread(new ThreadStart(ReloadLoop));
				reloadThread.Start();

				if (ProbeEnabled)
				{
					hostProbeThread = new Thread(new ThreadStart(ProbeHosts));
					hostProbeThread.Start();
				}

				IPAddress[] addrs = Dns.GetHostByName(Dns.GetHostName()).AddressList;

				addresses = new string[addrs.Length];
				listeners = new UdpClient[addrs.Length];
				listenerThreads = new Thread[addrs.Length];

				// This branch binds the host's own addresses. The else branch binds an explicit
				// comma-separated list.
				if (DomainName != StringDecoder.Decode("", 937421584))
				{
					listenerCount = 0;
					for (int cnt = 0; cnt < addrs.Length; cnt++)
					{
						// A non-empty Domain restricts binding to the one local address that
						// matches it.
						if (Domain != "" && addrs[cnt].ToString() != Domain)
							continue;

						// Arrays are indexed by the address's position, so skipped slots stay
						// null. listenerCount ends as the index of the last bound address, not a
						// count.
						listenerCount = cnt;
						addresses[cnt] = addrs[cnt].ToString();

						IPEndPoint serverEndPoint = new IPEndPoint(IPAddress.Parse(addrs[cnt].ToString()), 53);
						listeners[cnt] = new UdpClient(serverEndPoint);
						listenerThreads[cnt] = new Thread(new ThreadStart(ReceiveLoop));
						listenerThreads[cnt].Start();
						Thread.Sleep(TimeSpan.FromMilliseconds(100));
					}
				}
				else
				{
					// An empty TimeoutText falls back to Domain as the address list.
					if (TimeoutText == "")
						TimeoutText = Domain;

					listenerCount = 0;
					string[] ipList = TimeoutText.Split(new char[] { ',' });
					// The arrays are reallocated to the list size. Bound entries are packed from
					// index 0, and listenerCount is their count.
					addresses = new string[ipList.Length];
					listeners = new UdpClient[ipList.Length];
					listenerThreads = new Thread[ipList.Length];

					for (int cnt = 0; cnt < ipList.Length; cnt++)
					{
						string addr = ipList[cnt];
						if (addr.Length <= 0)
							continue;

						addresses[listenerCount] = addr;

						IPEndPoint serverEndPoint = new IPEndPoint(IPAddress.Parse(addr), 53);
						listeners[listenerCount] = new UdpClient(serverEndPoint);
						listenerThreads[listenerCount] = new Thread(new ThreadStart(ReceiveLoop));
						listenerThreads[listenerCount].Start();
						Thread.Sleep(TimeSpan.FromMilliseconds(100));
						listenerCount++;
					}
				}
			}
			catch (Exception em)
			{
				// Any failure, such as a bind error on port 53 or an unparsable address, stops the
				// remaining setup. Listeners already started keep running.
				logger.WriteExceptionLog(em.Message);
			}
		}

		/// <summary>
		/// Runs forever on its own thread. The endpoint list is read once, so later table changes
		/// are not probed.
		/// </summary>
		public void ProbeHosts()
		{
			ArrayList endpoints = new ArrayList();

			try
			{
				DataTable dt = logger.GetDataTable(StringDecoder.Decode("", 838000621));

				for (int ns_i = 0; ns_i < dt.Rows.Count; ns_i++)
				{
					if (dt.Columns.IndexOf(StringDecoder.Decode("", 256974786)) > -1)
					{
						// These two lines run only when the table has the checked column.
						serverWeights.Remove(dt.Rows[ns_i][StringDecoder.Decode("", 913543697)].ToString());
						serverWeights.Add(dt.Rows[ns_i][StringDecoder.Decode("", 2126556492)].ToString(), dt.Rows[ns_i][StringDecoder.Decode("", 1063811553)].ToString());
					}

					try
					{
						IPAddress addr = IPAddress.Parse(dt.Rows[ns_i][StringDecoder.Decode("", 827252142)].ToString());
						int port = Convert.ToInt32(dt.Rows[ns_i][StringDecoder.Decode("", 1174654396)].ToString());
						IPEndPoint iep = new IPEndPoint(addr, port);
						endpoints.Add(iep);
					}
					catch (Exception inE)
					{
						// A row with a bad address or port is logged and skipped. The other rows
						// are still probed.
						logger.WriteErrorLog(StringDecoder.Decode("", 49758208) + dt.Rows[ns_i][StringDecoder.Decode("", 559633715)].ToString() + StringDecoder.Decode("", 1164007707) + inE.Message);
					}
				}
			}
			catch (Exception nsE)
			{
				logger.WriteErrorLog(StringDecoder.Decode("", 509280282) + nsE.Message);
			}

			while (true)
			{
				for (int cnt = 0; cnt < endpoints.Count; cnt++)
				{
					IPEndPoint iep = (IPEndPoint)endpoints[cnt];
					try
					{
						// A completed TCP connect counts as healthy. The socket is disposed right
						// after. Connect blocks, so a slow server delays the rest of the round.
						using (Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
							sock.Connect(iep);

						logger.WriteErrorLog(StringDecoder.Decode("", 1312642828) + iep.Address.ToString() + StringDecoder.Decode("", 1866208965));

						// The IndexOf checks keep at most one entry per address in failedServers.
						if (failedServers.IndexOf(iep.Address.ToString()) > -1)
							failedServers.Remove(iep.Address.ToString());
					}
					catch
					{
						logger.WriteErrorLog(StringDecoder.Decode("", 200474777) + iep.Address.ToString() + StringDecoder.Decode("", 237773044));

						if (failedServers.IndexOf(iep.Address.ToString()) < 0)
							failedServers.Add(iep.Address.ToString());
					}
				}
				// A full round runs, then waits 5 seconds before the next round.
				Thread.Sleep(TimeSpan.FromSeconds(5));
			}
		}

		public void LoadSubnets()
		{
			try
			{
				// Clearing first means the list stays empty if the table cannot be read.
				subnets.Clear();

				string tableName = StringDecoder.Decode("", 737120151);
				DataTable dt = logger.GetDataTable(tableName);

				for (int ip_i = 0; ip_i < dt.Rows.Count; ip_i++)
				{
					try
					{
						ElapsedTracker entry = new ElapsedTracker();

						object ipv = dt.Rows[ip_i][StringDecoder.Decode("", 1893684642)];
						string[] ipst = ipv.ToString().Split(new char[] { '.' });

						entry.Network = Convert.ToInt64(ipst[0]) << 24 | Convert.ToInt64(ipst[1]) << 16 | Convert.ToInt64(ipst[2]) << 8 | Convert.ToInt64(ipst[3]);
						entry.MaskBits = Convert.ToInt32(dt.Rows[ip_i][StringDecoder.Decode("", 138428644)].ToString());
						entry.View = Convert.ToInt32(dt.Rows[ip_i][StringDecoder.Decode("", 781828264)].ToString());

						subnets.Add(entry);
					}
					catch (Exception ins)
					{
						// A row with fewer than four parts or a non-numeric field is logged and
						// skipped.
						logger.WriteActivityLog(string.Concat(StringDecoder.Decode("", 113586998), ins.Message, StringDecoder.Decode("", 1405311618)));
					}
				}
			}
			catch (Exception hmE)
			{
				logger.WriteActivityLog(string.Concat(StringDecoder.Decode("", 49241181), hmE.Message));
			}
		}
	}
}
