using System;
using System.Net.Sockets;
using System.Text;

namespace BrataBex
{
	public partial class DnsService : System.ServiceProcess.ServiceBase
	{
		// Finds a record in the zones or the host table
		// Parameters:
		//	reply	the request being answered
		//	RecType	the type of record to find
		//	strName	the name of the record to find
		// Returns
		//	bool	always true, the outcome is set on the reply
		public bool FindRecord(DnsServer reply, int RecType, string strName)
		{
			string strWildcard = "";
			int i;

			// With no zone, only the host table is consulted.
			ZoneCacheEntry zone = FindZone(strName);
			if (zone == null)
			{
				// No zone, look in the host table
				ZoneCacheEntry host = (ZoneCacheEntry)hostTable[StringDecoder.Decode("", 1941369188) + RecType + StringDecoder.Decode("", 242249483) + strName];
				if (host != null)
				{
					// Expired host entries are removed when looked up, and the lookup reports
					// NotFound.
					if (host.Expires < DateTime.Now)
					{
						// Expired record, remove it
						hostTable.Remove(StringDecoder.Decode("", 1658157724) + RecType + StringDecoder.Decode("", 522576319) + strName);
					}
					else
					{
						// Only the first record of a host entry is matched.
						MessageTemplate hostRec = (MessageTemplate)host.Records[0];
						if (hostRec.Type == RecType.ToString() && hostRec.Name == strName)
						{
							// Add to the Answers
							reply.Answers.Add(hostRec);

							// Set the outcome to success
							reply.Outcome = WorkerStage.Answered;
							return true;
						}
					}
				}

				reply.Outcome = WorkerStage.NotFound;
				return true;
			}

			// SOA request, answer with the zone information
			if (RecType == 6)
			{
				// Inside a zone, SOA questions are answered from the zone's own SOA, even without
				// a matching record.
				reply.SoaAnswers.Add(zone.Soa);
				reply.Outcome = WorkerStage.Answered;
				return true;
			}

			// Iterate the records looking for one that matches
			for (i = 0; i < zone.Records.Count; i++)
			{
				MessageTemplate rec = (MessageTemplate)zone.Records[i];

				// Found a matching Type and Name
				if (rec.Type == RecType.ToString() && rec.Name == strName)
				{
					reply.Answers.Add(rec);
					reply.Outcome = WorkerStage.Answered;
					return true;
				}

				// For type 1 questions a record of the decoded type is also accepted under the
				// same name.
				if (RecType == 1 && rec.Type == StringDecoder.Decode("", 1478273561) && rec.Name == strName)
				{
					reply.Answers.Add(rec);
					reply.Outcome = WorkerStage.Answered;
					return true;
				}
			}

			// Build the wildcard form of the name
			if (strName.IndexOf(StringDecoder.Decode("", 1184123973)) > -1)
			{
				// Keeps the name after the first match of the searched text and puts the decoded
				// prefix in front.
				strWildcard = StringDecoder.Decode("", 1404645984) + strName.Substring(strName.IndexOf(StringDecoder.Decode("", 287777251)) + 1);
			}
			else
			{
				strWildcard = StringDecoder.Decode("", 1903899416) + strName;
			}

			// Iterate the records again, answering with a copy named as requested
			for (i = 0; i < zone.Records.Count; i++)
			{
				MessageTemplate source = (MessageTemplate)zone.Records[i];
				// Works on a copy, so renaming it to the asked name leaves the cached zone record
				// unchanged.
				MessageTemplate rec = new MessageTemplate();
				rec.Name = source.Name;
				rec.Data = source.Data;
				rec.Preference = source.Preference;
				rec.Ttl = source.Ttl;
				rec.Type = source.Type;

				if (rec.Type == RecType.ToString() && rec.Name == StringDecoder.Decode("", 469777896) + strName)
				{
					rec.Name = strName;
					reply.Answers.Add(rec);
					reply.Outcome = WorkerStage.Answered;
					return true;
				}

				if (RecType == 1 && rec.Type == StringDecoder.Decode("", 1380897314) && rec.Name == StringDecoder.Decode("", 1118139968) + strName)
				{
					rec.Name = strName;
					reply.Answers.Add(rec);
					reply.Outcome = WorkerStage.Answered;
					return true;
				}

				if (rec.Type == RecType.ToString() && rec.Name == strWildcard)
				{
					rec.Name = strName;
					reply.Answers.Add(rec);
					reply.Outcome = WorkerStage.Answered;
					return true;
				}

				if (RecType == 1 && rec.Type == StringDecoder.Decode("", 1478340079) && rec.Name == strWildcard)
				{
					rec.Name = strName;
					reply.Answers.Add(rec);
					reply.Outcome = WorkerStage.Answered;
					return true;
				}
			}

			// Fall back to the host table
			ZoneCacheEntry entry = (ZoneCacheEntry)hostTable[StringDecoder.Decode("", 2050092262) + RecType + StringDecoder.Decode("", 1893231580) + strName];
			if (entry != null)
			{
				if (entry.Expires < DateTime.Now)
				{
					// Expired record, remove it
					hostTable.Remove(StringDecoder.Decode("", 796364851) + RecType + StringDecoder.Decode("", 570423204) + strName);
				}
				else
				{
					MessageTemplate entryRec = (MessageTemplate)entry.Records[0];
					if (entryRec.Type == RecType.ToString() && entryRec.Name == strName)
					{
						reply.Answers.Add(entryRec);
						reply.Outcome = WorkerStage.Answered;
						return true;
					}
				}
			}

			reply.Outcome = WorkerStage.NotFound;
			return true;
		}

		// Looks the name up among the forwarders and the cache
		public bool TryGetCachedAnswer(DnsServer reply, int RecType, string strName)
		{
			// Checks the forwarders for an exact then a wildcard key, then the cache. Only Outcome
			// is set; no answer record is added.
			int index = -1;
			int count;
			int i;
			string strWildcard;
			string[] parts;

			// Exact match among the forwarders
			index = FindNameIndex(forwarders, RecType + StringDecoder.Decode("", 1809941231) + strName);
			if (index < 0 && RecType == 1)
			{
				index = FindNameIndex(forwarders, StringDecoder.Decode("", 1862001299) + strName);
			}
			if (index > -1)
			{
				reply.Outcome = WorkerStage.Answered;
				return true;
			}

			// Build the wildcard form of the name
			count = 0;
			strWildcard = "";
			// Replaces the first label with the decoded prefix and rejoins the rest. For "a.b.c"
			// this gives prefix, separator, "b", separator, "c".
			parts = strName.Split('.');
			for (i = 0; i < parts.Length; i++)
			{
				string part = parts[i];
				if (count == 0)
				{
					strWildcard = StringDecoder.Decode("", 1925573450);
				}
				else
				{
					strWildcard = strWildcard + StringDecoder.Decode("", 1718881852) + part;
				}
				count++;
			}

			// Wildcard match among the forwarders
			index = FindNameIndex(forwarders, RecType + StringDecoder.Decode("", 871452202) + strWildcard);
			if (index < 0 && RecType == 1)
			{
				index = FindNameIndex(forwarders, StringDecoder.Decode("", 1539151386) + strWildcard);
			}
			if (index > -1)
			{
				reply.Outcome = WorkerStage.Answered;
				return true;
			}

			// Cache lookup
			index = FindNameIndex(cacheEntries, RecType + StringDecoder.Decode("", 1084526113) + strName);
			if (index > -1)
			{
				// Cache entries are '|'-separated with the expiry at index 5. Fewer fields or an
				// unparsable date throws to the caller.
				string[] fields = cacheEntries[index].ToString().Split('|');
				if (DateTime.Parse(fields[5]) < DateTime.Now)
				{
					// Expired record, remove from the cache
					cacheEntries.RemoveAt(index);
					index = -1;
				}
			}

			if (index < 0)
			{
				reply.Outcome = WorkerStage.NotFound;
			}
			else
			{
				reply.Outcome = WorkerStage.Answered;
			}
			return true;
		}

		// Send the reply to the client
		public void SendResponse(DnsServer reply)
		{
			UdpClient CurrentSocket = listeners[reply.ListenerIndex];
			// Only WritePosition bytes are sent; the rest of SendBuffer is padding.
			CurrentSocket.Send(reply.SendBuffer, reply.WritePosition, reply.ClientEndPoint);

			if (DumpPackets == StringDecoder.Decode("", 1860392817))
			{
				DumpPacket(reply.SendBuffer, reply.ClientEndPoint);
			}
		}

		public int ReadUInt16(DnsServer reply)
		{
			// Big-endian. Bytes 12 34 give 0x1234 = 4660. Reading past RecvBuffer throws, and &
			// binds tighter than |.
			int high = (reply.RecvBuffer[reply.ReadPosition++] & 255) << 8;
			byte low = reply.RecvBuffer[reply.ReadPosition++];
			return high | low & 255;
		}

		public string ReadDomainName(DnsServer reply)
		{
			string Result = "";
			reply.ReadPosition = ReadDnsName(reply.RecvBuffer, reply.ReadPosition, reply.RecvBuffer.Length, out Result);
			return Result;
		}

		public void WriteByte(DnsServer reply, int i)
		{
			reply.SendBuffer[reply.WritePosition++] = (byte)i;
		}

		public void WriteUInt16(DnsServer reply, int i)
		{
			unchecked
			{
				// Casts keep only the low 16 bits, e.g. 0x1234 writes 12 then 34.
				reply.SendBuffer[reply.WritePosition++] = (byte)(i >> 8);
				reply.SendBuffer[reply.WritePosition++] = (byte)i;
			}
		}

		// Output an integer to the reply
		public void WriteUInt32(DnsServer reply, long i)
		{
			unchecked
			{
				// Write in Big Endian (network order)
				reply.SendBuffer[reply.WritePosition++] = (byte)(i >> 24);
				reply.SendBuffer[reply.WritePosition++] = (byte)(i >> 16);
				reply.SendBuffer[reply.WritePosition++] = (byte)(i >> 8);
				reply.SendBuffer[reply.WritePosition++] = (byte)i;
			}
		}

		// Output a record to the reply
		public void WriteResourceRecord(DnsServer reply, string strName, int RecordType, int Binclass, long ttl)
		{
			// Name
			WriteDomainName(reply, strName);

			// Record Type
			WriteUInt16(reply, RecordType);

			// Class
			WriteUInt16(reply, Binclass);

			// TTL
			WriteUInt32(reply, ttl);
		}

		// Length a domain takes in the reply
		public int GetDomainNameLength(DnsServer reply, string strName)
		{
			int Result = 0;

			// Already written, only a 2 byte reference is needed
			if (reply.WrittenNames.IndexOf(strName) > -1)
			{
				return 2;
			}

			Encoding ascii = Encoding.ASCII;
			string[] strParts = strName.Split('.');
			for (int i = 0; i < strParts.Length; i++)
			{
				Result = Result + 1 + ascii.GetBytes(strParts[i]).Length;
			}
			return Result + 1;
		}

		// Output a count and domain to the reply
		public void WriteDomainName(DnsServer reply, string strName)
		{
			int i, j;
			string[] strParts;

			// Look for the domain name written earlier in the reply
			if (reply.WrittenNames.IndexOf(strName) > -1)
			{
				// Output a reference to the earlier occurrence to save space
				int offset = (int)reply.WrittenOffsets[reply.WrittenNames.IndexOf(strName)];
				// Sets the top two bits over the 14-bit offset. Offset 12 gives 0xC00C; 300 gives
				// 0xC12C. Offsets must stay below 0x4000.
				int pointer = ((offset >> 8 | 192) << 8) | offset << 8 >> 8;
				WriteUInt16(reply, pointer);
				return;
			}

			// Remember this name and where it is written for future references
			reply.WrittenNames.Add(strName);
			// Offsets are recorded before writing, so later names point at this name's first byte.
			reply.WrittenOffsets.Add(reply.WritePosition);

			Encoding ascii = Encoding.ASCII;

			// Split up the Domain name in it's parts
			strParts = strName.Split('.');

			// Output each part, prefixed with the length
			for (i = 0; i < strParts.Length; i++)
			{
				// Prefix the length
				reply.SendBuffer[reply.WritePosition++] = (byte)(strParts[i].Length & 255);
				byte[] binaryPart = ascii.GetBytes(strParts[i]);
				for (j = 0; j < binaryPart.Length; j++)
				{
					reply.SendBuffer[reply.WritePosition++] = binaryPart[j];
				}
			}

			// Terminate
			reply.SendBuffer[reply.WritePosition++] = 0;
		}

		// Output a string to the reply
		public void WriteAsciiString(DnsServer reply, string strToWrite)
		{
			byte[] buffer;
			int i;

			Encoding ascii = Encoding.ASCII;
			buffer = ascii.GetBytes(strToWrite);
			for (i = 0; i < buffer.Length; i++)
			{
				reply.SendBuffer[reply.WritePosition++] = buffer[i];
			}
		}
	}
}
