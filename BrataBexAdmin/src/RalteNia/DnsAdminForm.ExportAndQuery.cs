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
			string cn=exportFolderBox.Text.Trim();
			StreamWriter SW=null, ZW=null;
			try
			{		
				SW=new StreamWriter(cn+string.Intern("\\")+string.Intern("login_cfg.txt"),true);
				DataTable dt;
				dt =configStore.GetDataTable(string.Intern("c_master"));
				SW.WriteLine(string.Intern(""));
				SW.WriteLine(string.Intern(""));
				SW.WriteLine(string.Intern(""));
				SW.WriteLine(string.Intern(""));
				ArrayList l;
				l=new ArrayList();
				foreach(DataRow r in dt.Rows)
				{
					string s=r[string.Intern("szone")].ToString().TrimEnd(new char[]{}).ToLower().TrimEnd('.');
					ZW=new StreamWriter(cn+string.Intern("\\")+string.Intern("named")+string.Intern(".")+s+string.Intern(".zone"),true);
					if(l.IndexOf(s)<0)
					{
						l.Add(s);
						SW.WriteLine(string.Intern("zone \"")+s+string.Intern("\" in\r\n\r\n{\r\ntype master;\r\nfile \"")+s+string.Intern(".zone\";\r\n};"));
						ZW.WriteLine(string.Intern(""));

						ZW.WriteLine(string.Intern("")+s+string.Intern("")+s+string.Intern(""));
						ZW.WriteLine(string.Intern(""));
						ZW.WriteLine(string.Intern(""));
						ZW.WriteLine("");

						ZW.WriteLine(string.Intern("")+r[string.Intern("ip")].ToString()+string.Intern(" ")+r[string.Intern("email")].ToString()+string.Intern(""));
						ZW.WriteLine(string.Intern("\t(")+r[string.Intern("count")].ToString()+string.Intern("\t; serial"));
						ZW.WriteLine(string.Intern("\t")+r[string.Intern("srefresh")].ToString()+string.Intern("\t;refresh"));
						ZW.WriteLine(string.Intern("\t")+r[string.Intern("sretry")].ToString()+string.Intern("\t; retry"));
						ZW.WriteLine(string.Intern("\t")+r[string.Intern("sexp")].ToString()+string.Intern("\t; expiration"));
						ZW.WriteLine(string.Intern("\t")+r[string.Intern("sminimum")].ToString()+string.Intern("\t; minimum\r\n\t)"));
						ZW.WriteLine("");

						ZW.WriteLine(string.Intern(""));
						ZW.WriteLine(string.Intern(""));
						ZW.WriteLine(string.Intern(""));
						ZW.WriteLine("");
						ZW.WriteLine(string.Intern(" NS ")+r[string.Intern("sns1")].ToString());
						ZW.WriteLine("");
						ZW.WriteLine(string.Intern(""));
						ZW.WriteLine(string.Intern(""));
						ZW.WriteLine(string.Intern(""));
						ZW.WriteLine("");
					}

					string name=r[string.Intern("fqdn")].ToString().TrimEnd('.');
					string ip=r[string.Intern("ip")].ToString().TrimEnd('.');
					string type=r[string.Intern("stype")].ToString().TrimEnd('.');
					string email=r[string.Intern("email")].ToString().TrimEnd('.');
					if(name=="")name=string.Intern("localhost");
					if(type!=string.Intern("soa") && type!=string.Intern("A") && type!=string.Intern("AAAA") && type!=string.Intern("TXT"))
						ip=ip+string.Intern(".");

					String ar=string.Intern("");
					if(type==string.Intern("soa"))
						ar=name+string.Intern(" IN SOA ")+email+string.Intern(" ")+ip;
					else
						ar=name+string.Intern(" IN ")+type+string.Intern(" ")+ip;
					ZW.WriteLine(ar);

					ZW.Close() ;
				}
				SW.Close() ;
			     MessageBox.Show(string.Intern("Login configuration file,zone.cfg and master domain file are generated sucessfully"));
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally
			{
				if(ZW!=null) ZW.Close();
				if(SW!=null) SW.Close();
			}
			
		}
		private void ShowIndexOf(object sender, System.EventArgs e)
		{
			string as1=string.Intern("1/29/2007 1:30:55 PM");
			MessageBox.Show(as1.IndexOf(string.Intern("P")).ToString());
		}
		private void ShowDateDiff(object sender, System.EventArgs e)
		{
			long l=79235168;
			MessageBox.Show(string.Intern("Date diff in sec ")+l+string.Intern(" seconds"));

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
			   ZoneTransferState ss =new ZoneTransferState();
			   ss.Host=queryNameBox.Text.Trim();
			   WriteQuery(ss,ss.Host,ss.Type=this.ParseRecordType(recordTypeBox.Text.ToUpper()));
			   ss.Socket=new Socket(AddressFamily.InterNetwork,SocketType.Dgram,ProtocolType.Udp);
			   ss.Socket.Blocking=false;
			   ss.Socket.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.ReceiveTimeout,4000);
			   try
			   {
				   ss.Socket.SendTo(ss.Response,ss.WriteOffset,SocketFlags.None,new IPEndPoint(IPAddress.Parse(localAddressCombo.Text.Trim()),53));
			   }
			   catch(Exception ex)
			   {
				   ss.Socket.Close();
				   MessageBox.Show(ex.Message);
				   return;
			   }
			   for(int i=0;i<ss.Response.Length;i++)
			   {
				   ss.Response[i]=(byte)0;
			   }
			   queryResultBox.Text= string.Intern("TEST")+string.Intern(", ")+queryNameBox.Text+string.Intern("::")+localAddressCombo.Text;
			   ss.Socket.BeginReceive(ss.Response,0,512,SocketFlags.None,new AsyncCallback(OnDataReceived),ss);
		}
		public string DescribeCode(int j)
		{
			if(j==1)
				return string.Intern("A");
			else
			if(j==2)
				return string.Intern("NS");
			else
			if(j==5)
				return string.Intern("CNAME");
			else
			if(j==6)
				return string.Intern("SOA");
			else
			if(j==12)
				return string.Intern("PTR");
			else
			if(j==15)
				return string.Intern("MX");
			else
			if(j==16)
				return string.Intern("TXT");
			else
			if(j==28)
				return string.Intern("AAAA");
			else
			if (j==252)
				return string.Intern("AXFR");
			else
			if(j==255)
			{
				return string.Intern("ANY");
			}
			else
				return "";
		}
	}
}
