/*
 * Writes DNS master records from the "c_master" table out as a BIND-style zone list and one zone
 * file per zone, and sends a single DNS query over UDP whose reply is handled asynchronously.
 * ExportRecords reads every table row once, and SendQuery builds the request in a shared
 * ZoneTransferState buffer that is then reused for the reply. DescribeCode turns numeric record
 * types back into their names.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Timers;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Data;

namespace RalteNia
{
	public partial class DnsAdminForm : System.Windows.Forms.Form
	{
		private void ExportRecords(object sender, System.EventArgs e)
		{			
			string folder=exportFolderBox.Text.Trim();
			StreamWriter configWriter=null, zoneWriter=null;
			try
			{		
				// Both files are opened in append mode, so running the export again adds to
				// existing output instead of replacing it.
				configWriter=new StreamWriter(folder+"\\"+"login_cfg.txt",true);
				DataTable table;
				table =configStore.GetDataTable("c_master");
				configWriter.WriteLine("");
				configWriter.WriteLine("");
				configWriter.WriteLine("");
				configWriter.WriteLine("");
				ArrayList zones;
				zones=new ArrayList();
				foreach(DataRow row in table.Rows)
				{
					// An empty char array makes TrimEnd strip whitespace, so "Example.COM. "
					// becomes "example.com".
					string zone=row["szone"].ToString().TrimEnd(new char[]{}).ToLower().TrimEnd('.');
					// Each row reopens its zone's file and closes it at the end of the loop, so
					// rows for the same zone accumulate in one file.
					zoneWriter=new StreamWriter(folder+"\\"+"named"+"."+zone+".zone",true);
					// The zones list makes the zone entry and SOA header appear once per zone
					// within a run, however many rows share it.
					if(zones.IndexOf(zone)<0)
					{
						zones.Add(zone);
						configWriter.WriteLine("zone \""+zone+"\" in\r\n\r\n{\r\ntype master;\r\nfile \""+zone+".zone\";\r\n};");
						zoneWriter.WriteLine("");

						zoneWriter.WriteLine(""+zone+""+zone+"");
						zoneWriter.WriteLine("");
						zoneWriter.WriteLine("");
						zoneWriter.WriteLine("");

						zoneWriter.WriteLine(""+row["ip"].ToString()+" "+row["email"].ToString()+"");
						zoneWriter.WriteLine("\t("+row["count"].ToString()+"\t; serial");
						zoneWriter.WriteLine("\t"+row["srefresh"].ToString()+"\t;refresh");
						zoneWriter.WriteLine("\t"+row["sretry"].ToString()+"\t; retry");
						zoneWriter.WriteLine("\t"+row["sexp"].ToString()+"\t; expiration");
						zoneWriter.WriteLine("\t"+row["sminimum"].ToString()+"\t; minimum\r\n\t)");
						zoneWriter.WriteLine("");

						zoneWriter.WriteLine("");
						zoneWriter.WriteLine("");
						zoneWriter.WriteLine("");
						zoneWriter.WriteLine("");
						zoneWriter.WriteLine(" NS "+row["sns1"].ToString());
						zoneWriter.WriteLine("");
						zoneWriter.WriteLine("");
						zoneWriter.WriteLine("");
						zoneWriter.WriteLine("");
						zoneWriter.WriteLine("");
					}

					string name=row["fqdn"].ToString().TrimEnd('.');
					string ip=row["ip"].ToString().TrimEnd('.');
					string type=row["stype"].ToString().TrimEnd('.');
					string email=row["email"].ToString().TrimEnd('.');
					if(name=="")name="localhost";
					// Comparisons are case-sensitive. Every type except "soa", "A", "AAAA" and
					// "TXT" gets a trailing dot so its value is absolute: a CNAME value of
					// "host.example.com" is written as "host.example.com.".
					if(type!="soa" && type!="A" && type!="AAAA" && type!="TXT")
						ip=ip+".";

					String line="";
					if(type=="soa")
						line=name+" IN SOA "+email+" "+ip;
					else
						line=name+" IN "+type+" "+ip;
					zoneWriter.WriteLine(line);

					zoneWriter.Close() ;
				}
				configWriter.Close() ;
			     MessageBox.Show("Login configuration file,zone.cfg and master domain file are generated sucessfully");
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally
			{
				// Runs after errors too, and closing an already closed StreamWriter has no further
				// effect.
				if(zoneWriter!=null) zoneWriter.Close();
				if(configWriter!=null) configWriter.Close();
			}
			
		}
		private void ShowIndexOf(object sender, System.EventArgs e)
		{
			string date="1/29/2007 1:30:55 PM";
			MessageBox.Show(date.IndexOf("P").ToString());
		}
		private void ShowDateDiff(object sender, System.EventArgs e)
		{
			long seconds=79235168;
			MessageBox.Show("Date diff in sec "+seconds+" seconds");

		}


		private void OnTabChanged(object sender, System.EventArgs e)
		{
     
		}


			private void SendQueryClick(object sender, System.EventArgs e)
			{
				SendQuery();			   
			}

			public void SendQuery()
		{
			   ZoneTransferState query =new ZoneTransferState();
			   query.Host=queryNameBox.Text.Trim();
			   // The query is written into query.Response, and WriteOffset marks how many bytes
			   // SendTo transmits.
			   WriteQuery(query,query.Host,query.Type=this.ParseRecordType(recordTypeBox.Text.ToUpper()));
			   query.Socket=new Socket(AddressFamily.InterNetwork,SocketType.Dgram,ProtocolType.Udp);
			   query.Socket.Blocking=false;
			   query.Socket.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.ReceiveTimeout,4000);
			   try
			   {
				   // Sends to port 53 at the address typed in the combo box. A bad address or a
				   // send error closes the socket and ends the method.
				   query.Socket.SendTo(query.Response,query.WriteOffset,SocketFlags.None,new IPEndPoint(IPAddress.Parse(localAddressCombo.Text.Trim()),53));
			   }
			   catch(Exception ex)
			   {
				   query.Socket.Close();
				   MessageBox.Show(ex.Message);
				   return;
			   }
			   // Clears the sent query so the reply fills a zeroed buffer.
			   for(int i=0;i<query.Response.Length;i++)
			   {
				   query.Response[i]=0;
			   }
			   queryResultBox.Text= "TEST"+", "+queryNameBox.Text+"::"+localAddressCombo.Text;
			   // Reads at most 512 bytes, the standard UDP DNS message size, so Response must hold
			   // at least that many. OnDataReceived receives the same state object.
			   query.Socket.BeginReceive(query.Response,0,512,SocketFlags.None,new AsyncCallback(OnDataReceived),query);
		}
		/// <summary>
		/// Maps standard DNS type numbers to their mnemonics. For example, 28 gives "AAAA", and
		/// unlisted codes give "".
		/// </summary>
		public string DescribeCode(int j)
		{
			if(j==1)
				return "A";
			else
			if(j==2)
				return "NS";
			else
			if(j==5)
				return "CNAME";
			else
			if(j==6)
				return "SOA";
			else
			if(j==12)
				return "PTR";
			else
			if(j==15)
				return "MX";
			else
			if(j==16)
				return "TXT";
			else
			if(j==28)
				return "AAAA";
			else
			if (j==252)
				return "AXFR";
			else
			if(j==255)
			{
				return "ANY";
			}
			else
				return "";
		}
	}
}
