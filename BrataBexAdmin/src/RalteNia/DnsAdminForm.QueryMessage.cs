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
		public int ParseRecordType(string typeName)
		{
            int num;
			if (typeName == string .Intern("A"))
			{
				num = 1;
			}
			else
			{
				if (typeName == string .Intern("NS"))
				{
					num = 2;
				}
				else
				{
					if (typeName == string .Intern("CNAME"))
					{
						num = 5;
					}
					else
					{
						if (typeName == string .Intern("SOA"))
						{
							num = 6;
						}
						else
						{
							if (typeName == string .Intern("PTR"))
							{
								num = 12;
							}
							else
							{
								if (typeName == string .Intern("MX"))
								{
									num = 15;
								}
								else
								{
									if (typeName == string .Intern("TXT"))
									{
										num = 16;
									}
									else
									{
										if (typeName == string .Intern("AAAA"))
										{
											num = 28;
										}
										else
										{
											if (typeName == string .Intern("AXFR"))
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
		public bool WriteQuery(ZoneTransferState ax, string tzrrPath, int type)
		{
			ax.Flags = 256;
			ax.Class = 1;
			ax.WriteOffset = 0;
			for (int i = 0; i < ax.Response.Length; i++)
			{
				ax.Response[i] = 0;
			}

			ax.Id = 1300;
			WriteUInt16(ax, ax.Id);
			WriteUInt16(ax, ax.Flags);
			WriteUInt16(ax, 1);
			WriteUInt16(ax, 0);
			WriteUInt16(ax, 0);
			WriteUInt16(ax, 0);
			WriteName(ax, tzrrPath);
			WriteUInt16(ax, type);
			WriteUInt16(ax, ax.Class);
			byte[] bytes = ax.Response;
			int indx = ax.WriteOffset;
			bytes[indx++] = 0;
			return true;
		}
		public void WriteName(ZoneTransferState ax, string tzrrPath)
		{
			Encoding encoding = Encoding.ASCII;
			string[] array = tzrrPath.TrimEnd('.').Split(new []{'.' });
			foreach (string text in array)
			{
				ax.Response[ax.WriteOffset++] = (byte)(text.Length & 255);
				byte[] bytes = encoding.GetBytes(text);
				for (int i = 0; i < bytes.Length; i++)
				{
					ax.Response[ax.WriteOffset++] = bytes[i];
				}
			}

			ax.Response[ax.WriteOffset]= 0; ax.WriteOffset++;
		}
		public void WriteUInt16(ZoneTransferState ax, int val)
		{
			ax. Response[ax.WriteOffset++] = (byte)(val >> 8 & 255);
			ax. Response[ax.WriteOffset++] = (byte)(val & 255);
		}
		public void WriteUInt32(ZoneTransferState ax, long val)
		{
			ax. Response[ax.WriteOffset++] = (byte)(val >> 24);
			ax. Response[ax.WriteOffset++] = (byte)(val >> 16 & 255);
			ax. Response[ax.WriteOffset++] = (byte)(val >> 8 & 255);
			ax. Response[ax.WriteOffset++] = (byte)(val & 255);
		}
		public string DecodeResponse(byte[] z)
		{
			string A = "";
			if (z == null || z.Length < 12)
			{
				return A;
			}
			int num = (int)(z[4] & 255) << 8 | (int)(z[5] & 255);
			int num2 = (int)(z[6] & 255) << 8 | (int)(z[7] & 255);
			int num3 = (int)(z[8] & 255) << 8 | (int)(z[9] & 255);
			int num4 = (int)(z[10] & 255) << 8 | (int)(z[11] & 255);
			int num6 = 0;
			for (int i = 0; i < num; i++)
			{
				string nombre = "";
				num6 = ReadName(z, 12, z.Length, out nombre);
				if (num6 < 0)
				{
					return A;
				}
				num6 += 4;
				A = A + "Query(" + nombre + ")";
				A = A + " type(" + recordTypeBox.Text + ")";
				A += "\r\n";
			}
			for (int j = 0; j < num2 + num3 + num4; j++)
			{
				string host = "";
				num6 = ReadName(z, num6, z.Length, out host);
				if (num6 < 0 || num6 + 10 > z.Length)
				{
					return A;
				}
				int num8 = (int)(z[num6] & 255) << 8 | (int)(z[num6 + 1] & 255);
				int num10 = (int)(z[num6 + 8] & 255) << 8 | (int)(z[num6 + 9] & 255);
				num6 += 10;
				if (num6 + num10 > z.Length)
				{
					return A;
				}
				string text = "";
				switch (num8)
				{
				case 15:
				{
					num6 += 2;
					num6 = ReadName(z, num6, z.Length, out text);
					break;
				}
				case 1:
				{
					if (num6 + 4 > z.Length)
					{
						return A;
					}
					int num11 = (int)(z[num6++] & 255);
					int num12 = (int)(z[num6++] & 255);
					int num13 = (int)(z[num6++] & 255);
					int num14 = (int)(z[num6++] & 255);
					text = num11.ToString() + "." + num12.ToString() + "." + num13.ToString() + "." + num14.ToString();
					break;
				}
				case 2:
				case 5:
				case 12:
					num6 = ReadName(z, num6, z.Length, out text);
					break;
				case 6:
				{
					num6 = ReadName(z, num6, z.Length, out text);
					string text4 = "";
					num6 = ReadName(z, num6, z.Length, out text4);
					if (num6 < 0 || num6 + 20 > z.Length)
					{
						return A;
					}
					text = text + "." + text4;
					long num16 = (long)((int)(z[num6++] & 255) << 24 | (int)(z[num6++] & 255) << 16 | (int)(z[num6++] & 255) << 8 | (int)(z[num6++] & 255));
					long num17 = (long)((int)(z[num6++] & 255) << 24 | (int)(z[num6++] & 255) << 16 | (int)(z[num6++] & 255) << 8 | (int)(z[num6++] & 255));
					long num18 = (long)((int)(z[num6++] & 255) << 24 | (int)(z[num6++] & 255) << 16 | (int)(z[num6++] & 255) << 8 | (int)(z[num6++] & 255));
					long num19 = (long)((int)(z[num6++] & 255) << 24 | (int)(z[num6++] & 255) << 16 | (int)(z[num6++] & 255) << 8 | (int)(z[num6++] & 255));
					long num20 = (long)((int)(z[num6++] & 255) << 24 | (int)(z[num6++] & 255) << 16 | (int)(z[num6++] & 255) << 8 | (int)(z[num6++] & 255));
					text = string.Concat(new string[]
					{
						text,
						",",
						num16.ToString(),
						",",
						num17.ToString(),
						",",
						num18.ToString(),
						",",
						num19.ToString(),
						",",
						num20.ToString()
					});
					break;
				}
				default:
					text = Encoding.ASCII.GetString(z, num6, num10);
					num6 += num10;
					break;
				}
				if (num6 < 0)
				{
					return A;
				}
				A = string.Concat(new string[]
				{
					A,
					host,
					" ",
					configStore.RecordTypeToName(num8),
					" ",
					text,
					"\r\n"
				});
			}
			return A;
		}

		private int ReadName(byte[] z, int ptr, int eomorig, out string dname)
		{
			Encoding encoding = Encoding.ASCII;
			dname = "";
			string text = "";
			int start = ptr;
			if (ptr < 0 || ptr >= eomorig || ptr >= z.Length)
			{
				return -1;
			}
			int num = (int)(z[ptr++] & 255);
			if (num == 0)
			{
				return ptr;
			}
			while (ptr <= eomorig)
			{
				if ((num & 192) == 192)
				{
					if (ptr >= eomorig)
					{
						return -1;
					}
					int num2 = (num & 63) << 8 | (int)(z[ptr++] & 255);
					if (num2 >= start)
					{
						return -1;
					}
					if (ReadName(z, num2, eomorig, out text) < 0)
					{
						return -1;
					}
					dname += text;
					return ptr;
				}
				if (ptr + num > eomorig)
				{
					return -1;
				}
				dname += encoding.GetString(z, ptr, num);
				ptr += num;
				if (ptr >= eomorig)
				{
					return -1;
				}
				num = (int)(z[ptr++] & 255);
				if (num == 0)
				{
					return ptr;
				}
				dname += ".";
			}
			return ptr;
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
			Process.Start(string.Intern("http://evribex-w.sourceforge.net/"));
		}

		private void OnRegisterClick(object sender, EventArgs e)
		{
			SendDnsRequest();
		}
	}
}
