/*
 * Builds DNS query messages into a ZoneTransferState buffer and turns raw DNS response bytes into
 * readable text. ParseRecordType maps a record-type name to its numeric code. WriteQuery clears
 * the buffer and writes the header, question name, type and class through WriteUInt16 and
 * WriteName, and each of these advances the shared WriteOffset. DecodeResponse walks the question
 * section and then every resource record, using ReadName to follow labels and compression
 * pointers. It formats each record by its type. The remaining members are form event handlers, and
 * the register button sends the request.
 */
#pragma warning disable
using System;
using System.Data;
using System.Diagnostics;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Windows.Forms;

using IPAddress = System.Net.IPAddress;
namespace RalteNia
{
	public partial class DnsAdminForm : Form
	{
		/// <summary>
		/// Any other name, null included, falls back to 1, the A code, so an unrecognised selection
		/// still yields a usable query; 252 is the zone-transfer request type.
		/// </summary>
		public int ParseRecordType(string typeName)
		{
            int num;
			if (typeName == "A")
			{
				num = 1;
			}
			else
			{
				if (typeName == "NS")
				{
					num = 2;
				}
				else
				{
					if (typeName == "CNAME")
					{
						num = 5;
					}
					else
					{
						if (typeName == "SOA")
						{
							num = 6;
						}
						else
						{
							if (typeName == "PTR")
							{
								num = 12;
							}
							else
							{
								if (typeName == "MX")
								{
									num = 15;
								}
								else
								{
									if (typeName == "TXT")
									{
										num = 16;
									}
									else
									{
										if (typeName == "AAAA")
										{
											num = 28;
										}
										else
										{
											if (typeName == "AXFR")
											{
												num = 252;
											}
											else
											{
												num = 1;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return num;
		}
		public bool WriteQuery(ZoneTransferState query, string name, int type)
		{
			// 256 is 0x0100, which sets only the recursion-desired bit; class 1 is the Internet
			// class.
			query.Flags = 256;
			query.Class = 1;
			query.WriteOffset = 0;
			for (int i = 0; i < query.Response.Length; i++)
			{
				query.Response[i] = 0;
			}

			// The fixed id 1300 is written as bytes 0x05, 0x14.
			query.Id = 1300;
			WriteUInt16(query, query.Id);
			WriteUInt16(query, query.Flags);
			// One question, then zero answer, authority and additional records.
			WriteUInt16(query, 1);
			WriteUInt16(query, 0);
			WriteUInt16(query, 0);
			WriteUInt16(query, 0);
			WriteName(query, name);
			WriteUInt16(query, type);
			WriteUInt16(query, query.Class);
			// Writes a zero after the class field without advancing the offset, so WriteOffset
			// ends equal to the message length.
			query.Response[query.WriteOffset] = 0;
			return true;
		}
		public void WriteName(ZoneTransferState query, string name)
		{
			Encoding encoding = Encoding.ASCII;
			// The trailing dot is trimmed so that "a.bc." yields labels "a" and "bc", encoded as
			// 1,'a',2,'b','c',0 (six bytes); an empty name gives two zero bytes.
			string[] array = name.TrimEnd('.').Split(new []{'.' });
			foreach (string text in array)
			{
				query.Response[query.WriteOffset++] = (byte)(text.Length & 255);
				byte[] bytes = encoding.GetBytes(text);
				for (int i = 0; i < bytes.Length; i++)
				{
					query.Response[query.WriteOffset++] = bytes[i];
				}
			}

			query.Response[query.WriteOffset]= 0; query.WriteOffset++;
		}
		/// <summary>
		/// Writes the low 16 bits in big-endian order.
		/// </summary>
		public void WriteUInt16(ZoneTransferState query, int value)
		{
			query.Response[query.WriteOffset++] = (byte)(value >> 8 & 255);
			query.Response[query.WriteOffset++] = (byte)(value & 255);
		}
		/// <summary>
		/// Writes four bytes, most significant first.
		/// </summary>
		public void WriteUInt32(ZoneTransferState query, long value)
		{
			query.Response[query.WriteOffset++] = (byte)(value >> 24);
			query.Response[query.WriteOffset++] = (byte)(value >> 16 & 255);
			query.Response[query.WriteOffset++] = (byte)(value >> 8 & 255);
			query.Response[query.WriteOffset++] = (byte)(value & 255);
		}
		public string DecodeResponse(byte[] message)
		{
			string result = "";
			// 12 bytes is the fixed header size; on any malformed point the text decoded so far is
			// returned.
			if (message == null || message.Length < 12)
			{
				return result;
			}
			// Section counts are big-endian 16-bit values at header bytes 4 to 11.
			int questionCount = (message[4] & 255) << 8 | (message[5] & 255);
			int answerCount = (message[6] & 255) << 8 | (message[7] & 255);
			int authorityCount = (message[8] & 255) << 8 | (message[9] & 255);
			int additionalCount = (message[10] & 255) << 8 | (message[11] & 255);
			int offset = 0;
			for (int i = 0; i < questionCount; i++)
			{
				string name = "";
				offset = ReadName(message, 12, message.Length, out name);
				if (offset < 0)
				{
					return result;
				}
				// Skips the 2-byte type and 2-byte class after the question name.
				offset += 4;
				result = result + "Query(" + name + ")";
				// The type label comes from the form's record-type box, not from the message.
				result = result + " type(" + recordTypeBox.Text + ")";
				result += "\r\n";
			}
			// Answer, authority and additional records share one layout, so a single loop handles
			// all three.
			for (int j = 0; j < answerCount + authorityCount + additionalCount; j++)
			{
				string host = "";
				offset = ReadName(message, offset, message.Length, out host);
				if (offset < 0 || offset + 10 > message.Length)
				{
					return result;
				}
				// After the owner name come 10 fixed bytes: type (2), class (2), TTL (4) and data
				// length (2); only type and length are used.
				int type = (message[offset] & 255) << 8 | (message[offset + 1] & 255);
				int length = (message[offset + 8] & 255) << 8 | (message[offset + 9] & 255);
				offset += 10;
				if (offset + length > message.Length)
				{
					return result;
				}
				string data = "";
				switch (type)
				{
				case 15:
				{
					// MX data starts with a 2-byte preference, skipped before reading the exchange
					// name.
					offset += 2;
					offset = ReadName(message, offset, message.Length, out data);
					break;
				}
				case 1:
				{
					if (offset + 4 > message.Length)
					{
						return result;
					}
					int octet1 = message[offset++] & 255;
					int octet2 = message[offset++] & 255;
					int octet3 = message[offset++] & 255;
					int octet4 = message[offset++] & 255;
					data = octet1.ToString() + "." + octet2.ToString() + "." + octet3.ToString() + "." + octet4.ToString();
					break;
				}
				case 2:
				case 5:
				case 12:
					offset = ReadName(message, offset, message.Length, out data);
					break;
				case 6:
				{
					// SOA data holds the primary server name, then the mailbox name, then five
					// 32-bit counters, which need 20 bytes.
					offset = ReadName(message, offset, message.Length, out data);
					string mbox = "";
					offset = ReadName(message, offset, message.Length, out mbox);
					if (offset < 0 || offset + 20 > message.Length)
					{
						return result;
					}
					data = data + "." + mbox;
					long serial = (message[offset++] & 255) << 24 | (message[offset++] & 255) << 16 | (message[offset++] & 255) << 8 | (message[offset++] & 255);
					long refresh = (message[offset++] & 255) << 24 | (message[offset++] & 255) << 16 | (message[offset++] & 255) << 8 | (message[offset++] & 255);
					long retry = (message[offset++] & 255) << 24 | (message[offset++] & 255) << 16 | (message[offset++] & 255) << 8 | (message[offset++] & 255);
					long expire = (message[offset++] & 255) << 24 | (message[offset++] & 255) << 16 | (message[offset++] & 255) << 8 | (message[offset++] & 255);
					long minimum = (message[offset++] & 255) << 24 | (message[offset++] & 255) << 16 | (message[offset++] & 255) << 8 | (message[offset++] & 255);
					data = string.Concat(new string[]
					{
						data,
						",",
						serial.ToString(),
						",",
						refresh.ToString(),
						",",
						retry.ToString(),
						",",
						expire.ToString(),
						",",
						minimum.ToString()
					});
					break;
				}
				default:
					// Other types, such as TXT and AAAA, are shown as their raw data bytes read as
					// ASCII.
					data = Encoding.ASCII.GetString(message, offset, length);
					offset += length;
					break;
				}
				if (offset < 0)
				{
					return result;
				}
				// One line per record: owner name, type name from configStore, then the decoded
				// data.
				result = string.Concat(new string[]
				{
					result,
					host,
					" ",
					configStore.RecordTypeToName(type),
					" ",
					data,
					"\r\n"
				});
			}
			return result;
		}

		/// <summary>
		/// Returns the offset just past the name, or -1 on error, and joins labels with dots. A
		/// length byte with both top bits set starts a 14-bit pointer, so bytes C0 0C point to
		/// offset 12. The pointer must lie before this name's start, so each jump moves strictly
		/// backwards and recursion ends. After a pointer, the returned offset is past its two
		/// bytes, not past the target.
		/// </summary>
		private int ReadName(byte[] message, int offset, int end, out string name)
		{
			Encoding encoding = Encoding.ASCII;
			name = "";
			string pointedName = "";
			int start = offset;
			if (offset < 0 || offset >= end || offset >= message.Length)
			{
				return -1;
			}
			int length = message[offset++] & 255;
			// A zero length byte is the root name, which decodes as the empty string.
			if (length == 0)
			{
				return offset;
			}
			while (offset <= end)
			{
				if ((length & 192) == 192)
				{
					if (offset >= end)
					{
						return -1;
					}
					int pointer = (length & 63) << 8 | (message[offset++] & 255);
					if (pointer >= start)
					{
						return -1;
					}
					if (ReadName(message, pointer, end, out pointedName) < 0)
					{
						return -1;
					}
					name += pointedName;
					return offset;
				}
				if (offset + length > end)
				{
					return -1;
				}
				name += encoding.GetString(message, offset, length);
				offset += length;
				// Each label must be followed by another length byte inside the message.
				if (offset >= end)
				{
					return -1;
				}
				length = (message[offset++] & 255);
				if (length == 0)
				{
					return offset;
				}
				name += ".";
			}
			return offset;
		}

		private void OnFormLoad(object sender, EventArgs e)
		{
		}

		private void OnRecordTypeChanged(object sender, EventArgs e)
		{
		}

		private void OnFormClosing(object sender, EventArgs e)
		{
		}

		private void OnAboutLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Process.Start("http://evribex-w.sourceforge.net/");
		}

		private void OnRegisterClick(object sender, EventArgs e)
		{
			// The register button sends the DNS request.
			SendDnsRequest();
		}
	}
}
