using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Management;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.Xml;




namespace BrataBex
{
	
	/// <summary>
	/// Settings, log files and database access of the DNS service.
	/// </summary>
	public class DnsManager
	{

		// read from the settings file
		public ArrayList ConfigKeys = new ArrayList();
		public ArrayList ConfigValues=new ArrayList();
		public string ConnectionString ="";
		// the base directory with its closing separator, which mono-service leaves out
		private static readonly string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\') + "\\";
		public string ConfigFilePath =BaseDirectory+"fenvirex_dns\\servers.xml";
		public string CustomConfigFilePath =BaseDirectory+"fenvirex_dns\\servers_custom.xml";
		public string DailyLogPath ="";
		public string DailyTraceLogPath ="";
		public string ActivityLogPath ="";
		public string ErrorLogPath ="";
		public string DebugLogPath ="";
		public string StatusFilePath ="";
		public string ExceptionLogPath ="";
		public string LogEnabled = StringDecoder.Decode("", 1569796078);
		public string DebugEnabled = StringDecoder.Decode("", 300945417);
		public string TraceEnabled = StringDecoder.Decode("", 1220952229);
		public string ErrorLogEnabled = StringDecoder.Decode("", 1874418032);
		public string ExceptionLogEnabled = StringDecoder.Decode("", 1322641763);
		public string DatabaseProvider = StringDecoder.Decode("", 851809461);
		public string ProviderDetails = StringDecoder.Decode("", 820709520);
		//hash pentru servere_custom
		private Hashtable customSettings=new Hashtable();






		public DnsManager()
		{
			string dir = BaseDirectory + StringDecoder.Decode("", 236501871);
			StatusFilePath = BaseDirectory + StringDecoder.Decode("", 341832474);

			//if there is no log dir than create it.
			if(!(System.IO.Directory.Exists(dir)))
				System.IO.Directory.CreateDirectory(dir);

			//file name to save the log
			this.DailyLogPath = dir+"log_" + System.DateTime.Today.Year+"_"+System.DateTime.Today.Month+"_"+System.DateTime.Today.Day+".txt";
			this.DailyTraceLogPath = dir+"EvriBex_errors_" + System.DateTime.Today.Year+"_"+System.DateTime.Today.Month+"_"+System.DateTime.Today.Day+".txt";	

			this.ActivityLogPath = dir + StringDecoder.Decode("", 1344745904);
			this.ErrorLogPath = dir + StringDecoder.Decode("", 1342557259);
			this.ExceptionLogPath = dir + StringDecoder.Decode("", 94311226);
			this.DebugLogPath = dir + StringDecoder.Decode("", 1198325412);

			// read from the settings file
			LoadConfiguration();
			string IP = GetConfigValue("IP");	
			string Port = GetConfigValue("Port");
			string ID = GetConfigValue("ID");
			string Pw = GetConfigValue("PW");
			string Database = GetConfigValue("Database");
			this.LogEnabled = GetConfigValue(StringDecoder.Decode("", 1874286527));
			this.DebugEnabled = GetConfigValue(StringDecoder.Decode("", 2138698919));
			this.TraceEnabled = GetConfigValue(StringDecoder.Decode("", 703654660));
			this.ErrorLogEnabled = GetConfigValue(StringDecoder.Decode("", 1124652926));
			this.ExceptionLogEnabled = GetConfigValue(StringDecoder.Decode("", 34243700));
			this.ProviderDetails = GetConfigValue(StringDecoder.Decode("", 1566464831));
			if(Port=="")
				Port = StringDecoder.Decode("", 359869976);

			this.DatabaseProvider = GetConfigValue("Type");
			string dataFile = GetConfigValue(StringDecoder.Decode("", 1409806639));
			if(dataFile.IndexOf(StringDecoder.Decode("", 102674004)) < 1)
				dataFile = BaseDirectory + StringDecoder.Decode("", 962045634) + dataFile;

			if(this.DatabaseProvider == StringDecoder.Decode("", 280841806))
				ConnectionString = "Data Source=" + IP + "," + Port + ";UID=" + ID + ";Initial Catalog=" + Database + ";Password=" + Pw + ";Pooling=false";
			else
				ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + dataFile;
		}



		// write to log file
		public void WriteExceptionLog(string message)
		{
			try
			{
				if(ExceptionLogEnabled == "1")
				{
					StreamWriter sw = new StreamWriter(ExceptionLogPath,true);
					sw.Write(message);
					sw.Flush();
					sw.Close();										
				}
			}
			catch
			{
			}
		}

		public void WriteExceptionLog(string message,string category)
		{
			try
			{
				if(ExceptionLogEnabled == "1")
				{
					string text="";
					text = StringDecoder.Decode("", 179892874) + DateTime.Now + StringDecoder.Decode("", 265229735) + DateTime.Now.Millisecond + StringDecoder.Decode("", 1142102113) + message + StringDecoder.Decode("", 1869933092) + category + StringDecoder.Decode("", 1011059046);

					StreamWriter sw = new StreamWriter(ExceptionLogPath,true);
					sw.Write(text);
					sw.Flush();
					sw.Close();
				}
			}
			catch
			{
			}
		}

		public void WriteDailyLog(string message)
		{
			try
			{
				if(LogEnabled == StringDecoder.Decode("", 242271318))
				{
					StreamWriter sw = new StreamWriter(this.DailyLogPath,true);
					sw.Write(message);
					sw.Flush();
					sw.Close();
				}
			}
			catch
			{
				
			}
		}

		public void WriteStatusFile(string str)
		{
			DnsManager manager = this;
			StreamWriter sw = new StreamWriter(manager.StatusFilePath,false);
			sw.Write(str);
			sw.Flush();
			sw.Close();
		}

		public void WriteActivityLog(string message)
		{
			try
			{
				if(TraceEnabled == StringDecoder.Decode("", 1503650944))
				{
					string text="";
					text = StringDecoder.Decode("", 1973744210) + DateTime.Now + StringDecoder.Decode("", 1382700697) + message + StringDecoder.Decode("", 1487694299);

					StreamWriter sw = new StreamWriter(this.ActivityLogPath,true);
					sw.Write(text);
					sw.Flush();
					sw.Close();
				}
			}
			catch
			{
				
			}
		}

		public void WriteTimestampedLog(string message)
		{
			try
			{
				if(ExceptionLogEnabled == StringDecoder.Decode("", 1469143124))
				{
					string text="";
					text = StringDecoder.Decode("", 240553280) + DateTime.Now + StringDecoder.Decode("", 2076302548) + message + StringDecoder.Decode("", 1835471826);

					StreamWriter sw = new StreamWriter(this.ExceptionLogPath,true);
					sw.Write(text);
					sw.Flush();
					sw.Close();
				}
			}
			catch
			{
				
			}
		}

		public void WriteErrorLog(string message)
		{
			try
			{
				if(ErrorLogEnabled == StringDecoder.Decode("", 645770093))
				{
					string text="";
					text = StringDecoder.Decode("", 824615646) + DateTime.Now + StringDecoder.Decode("", 740662079) + message + StringDecoder.Decode("", 1908325177);

					StreamWriter sw = new StreamWriter(this.ErrorLogPath,true);
					sw.Write(text);
					sw.Flush();
					sw.Close();
				}
			}
			catch
			{
				
			}
		}

		public void WriteDebugLog(string message)
		{
			try
			{
				if(DebugEnabled == StringDecoder.Decode("", 2095334473))
				{
					string text="";
					text = StringDecoder.Decode("", 1630186078) + DateTime.Now + StringDecoder.Decode("", 304490449) + message + StringDecoder.Decode("", 1837753502);

					StreamWriter sw = new StreamWriter(this.DebugLogPath,true);
					sw.Write(text);
					sw.Flush();
					sw.Close();
				}
			}
			catch
			{
				
			}
		}

		public void WriteTraceLog(string message, string category)
		{
			try
			{
				string text="";
				text = StringDecoder.Decode("", 1615622874) + DateTime.Now + StringDecoder.Decode("", 1428650980) + DateTime.Now.Millisecond + StringDecoder.Decode("", 919153110) + message + StringDecoder.Decode("", 1139713653) + category + StringDecoder.Decode("", 1319864534);

				StreamWriter sw = new StreamWriter(this.DailyTraceLogPath,true);
				sw.Write(text);
				sw.Flush();
				sw.Close();
			}
			catch
			{
				
			}
		}


		public string GetValidatedValue(ArrayList keys,ArrayList values,string name,ServiceStatus status,ServiceMode mode)
		{
			string result="";
			if(keys.IndexOf(name)>-1)
				result=values[keys.IndexOf(name)].ToString();
			if(mode==ServiceMode.Mandatory)
			{
				if(result=="")
					//a required value is missing
					throw new Exception(name+" missing.\r\n");
			}
			if(status == ServiceStatus.Active)
			{
				Regex regex = new Regex("^[0-9]*$");
				if(!regex.IsMatch(result))
				{
					throw new Exception(name+" invalid.\r\n");
				}
				if(result.Length > 10)
					throw new Exception(name+" invalid.\r\n");

			}
			return result;
		}
		public int ExecuteSqlCommand(string sql)
		{
			int result;
			SqlConnection conn = new SqlConnection(this.ConnectionString);
			try
			{
				conn.Open();
				SqlCommand comm = new SqlCommand();
				comm.Connection = conn;
				comm.CommandType = CommandType.Text;
				comm.CommandText = sql;
				result = comm.ExecuteNonQuery();
			}
			catch(Exception exp)
			{
				throw new Exception(exp.Message);
			}
			finally
			{
				conn.Close();
			}
			return result;
		}

		public void ExecuteOleDbCommand(string sql)
		{
			using(OleDbConnection conn = new OleDbConnection(this.ConnectionString))
			{
				try
				{
					conn.Open();
					OleDbCommand cmd = conn.CreateCommand();
					cmd.CommandText = sql;
					cmd.CommandType = CommandType.Text;
					cmd.ExecuteNonQuery();
				}
				catch(Exception exp)
				{
					WriteExceptionLog("SQL execution exception:"+sql);
					throw new Exception(exp.Message);
				}
				finally
				{
					conn.Close();
					conn.Dispose();
				}
			}
		}
		public DataSet FillSqlDataSet(string sql, string tableName, string connectionString, out string serverType)
		{
			SqlConnection conn = new SqlConnection(connectionString);
			DataSet ds = new DataSet();
			serverType="";
			try
			{
				conn.Open();
				SqlCommand sqlexec = new SqlCommand(sql, conn);
				sqlexec.CommandType = CommandType.Text;
				SqlDataAdapter adp = new SqlDataAdapter();
				adp.SelectCommand = sqlexec;
				adp.Fill(ds,tableName);
			}
			catch(Exception exp)
			{
				throw new Exception(exp.Message);
			}
			finally
			{
				conn.Close();
			}
			return ds;

		}
		public DataSet FillOleDbDataSet(string sql, string tableName, string connectionString, out string serverType)
		{
			OleDbConnection conn;
			DataSet ds = new System.Data.DataSet();
			serverType="";
			conn = new OleDbConnection(connectionString);
			try
			{
				conn.Open();
				OleDbCommand sqlexec = conn.CreateCommand();
				sqlexec.CommandText = sql;
				sqlexec.CommandType = CommandType.Text;
				OleDbDataAdapter adp = new OleDbDataAdapter();
				adp.SelectCommand = sqlexec;
				adp.Fill(ds,tableName);
			}
			catch(Exception exp)
			{
				throw new Exception(exp.Message);
			}
			finally
			{
				conn.Close();
			}
			return ds;
		}

		public DataTable GetDataTable(string sql)		
		{
			string result = "";
			DataSet ds = new DataSet();
			try
			{
				//based on server type execute query
				if(DatabaseProvider == "2")
				{
					ds = this.FillOleDbDataSet(sql, "dsetRecedos", this.ConnectionString ,out result);
				}
				else
					ds = this.FillSqlDataSet(sql, "dsetRecedos", this.ConnectionString ,out result);

				//return table
				DataTable table = ds.Tables["dsetRecedos"];
				return table;
			}
			catch(Exception exp)
			{
				throw new Exception(exp.Message);
			}
			finally
			{
				if(ds != null)
					ds.Dispose();
			}
		}
		// read a value loaded from the settings file
		public string GetConfigValue(string key)
		{
			if(ConfigKeys.IndexOf(key)>-1)
			{
				return ConfigValues[ConfigKeys.IndexOf(key)].ToString();
			}
			else
				return "";

		}

		public void LoadConfiguration()
		{
			ConfigKeys.Clear();
			ConfigValues.Clear();
			try
			{
				if(System.IO.File.Exists(ConfigFilePath))
				{
					XmlDocument doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.Load(this.ConfigFilePath);
					foreach(XmlNode nn in doc.ChildNodes){
						if(nn.LocalName=="main")
							foreach(XmlNode cn in nn.ChildNodes)
						
							{
								if(cn.LocalName=="settings"){
									foreach(XmlNode dn in cn){
										ConfigKeys.Add(dn.Attributes["name"].Value);
										ConfigValues.Add(dn.Attributes["value"].Value);
									}
								}
							}
					}
				}
				else
				{
					return;
				}
			}
			catch(Exception e)
			{		
				throw new Exception("errors writting settings.xml file:"+e.Message);
			}
			//custom config file
			try
			{
				if(System.IO.File.Exists(CustomConfigFilePath))
				{
					XmlDocument doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.Load(this.CustomConfigFilePath);
					foreach(XmlNode nn in doc.ChildNodes){
						if(nn.LocalName=="settings_custom")
							foreach(XmlNode cn in nn.ChildNodes)
						
							{
								if(cn.LocalName=="settings_custom"){
									foreach(XmlNode dn in cn){
										customSettings.Remove(dn.Attributes["ip"].Value);
										customSettings.Add(dn.Attributes["ip"].Value,dn.Attributes["port"].Value);
									}
								}
							}
					}
				}
			}
			catch(Exception e)
			{		
				throw new Exception("errors writting settings_custom.xml file:"+e.Message);
			}
		}
		public string GetCustomSetting(string key)
		{
			try
			{
				string resus=null;
				resus = (string)customSettings[key];
				if(resus == null)
					return "";
				return resus;
			}
			catch(Exception)
			{
				return "";
			}
		}

		public void SaveConfiguration()
		{
			XmlDocument xmldoc = new XmlDocument();
			//create the xml declaration node
			XmlDeclaration xmlDec = xmldoc.CreateXmlDeclaration("1.0", null, null);
			xmlDec.Encoding = "utf-8";
			xmldoc.AppendChild(xmlDec);
			
			//create the root node
			XmlElement root = xmldoc.CreateElement("main");
			xmldoc.AppendChild(root);
			
			XmlElement names = xmldoc.CreateElement("settings");
			root.AppendChild(names);

			//loop through the settings
			
			foreach(string se in this.ConfigKeys)
			{
				XmlElement name = xmldoc.CreateElement("binok");
				name.SetAttribute("name", se);
				name.SetAttribute("value", ConfigValues[this.ConfigKeys.IndexOf(se)].ToString());
				names.AppendChild(name);
			}
			
			XmlTextWriter writer;
			writer = new XmlTextWriter(this.ConfigFilePath, System.Text.Encoding.GetEncoding("UTF-8"));
			writer.Formatting = Formatting.Indented;
			xmldoc.WriteContentTo(writer);
			writer.Flush();
			writer.Close();
		}
		public void AddConfigValue(string key, string value)
		{
			this.ConfigKeys.Add(key);
			this.ConfigValues.Add(value);
		}
		private static Random random = new Random();
		public string GenerateRandomString()
		{
			string guid = "";				

			string characters = "0123456789ABCDEF"; 


			guid = guid + characters[random.Next(characters.Length)] + characters[random.Next(characters.Length)];
			return guid;
		}					


		public string GetLocalAddress(string address)
		{
			ArrayList ip_s = new ArrayList();
			IPAddress[] aIPs = Dns.GetHostByName(Dns.GetHostName()).AddressList ;
			for (int c=0; c<aIPs.Length ; c=c+1)
				ip_s.Add(aIPs[c].ToString());
			if(ip_s.Count < 1)
			{
				this.WriteExceptionLog("No IP addresses are bound to the servers NIC card. We cannot start. Contact the administrator.\r\n");
				return "";
			}
			if(ip_s.IndexOf(address)<0)
				return "";
			return address;
		}

		public bool IsInteger(string value)
		{
			try
			{
				Convert.ToInt32(value);
				return true;
			}
			catch
			{
				return false;
			}
		}


		public string RecordTypeToName(int recordType)
		{
			string result="";
			switch (recordType)
			{
				case 1:
					result = "[A] 'Normal' Host Address";
					break;
				case 2:
					result = "[NS] 'Normal' Name Server";
					break;
				case 6:
					result = "[SOA] Start Of Authority";
					break;
				case 5:
					result = "[CNAME] A CNAME Alias";
					break;
				case 12:
					result = "[PTR] IP Reverse Lookup";
					break;
				case 15:
					result = "[MX] Mail Host Address";
					break;
				case 16:
					result = "[TXT] Text Record";
					break;
				case 28:
					result = "[AAAA] Host Address (IPv6)";
					break;
				case 251:
					result = "[ixfr] IP Fast Finahortransfe";
					break;
				case 255:
					result = "[all] all records";
					break;
				default:
					result = "";
					break;
			}
			return result;
		}
		public int NameToRecordType(string recordName)
		{
			int result;
			switch("[" + recordName + "]")
			{
				case "[A]":
					result = 1;
					break;
				case "[NS]":
					result = 2;
					break;
				case "[SOA]":
					result = 6;
					break;
				case "[CNAME]":
					result = 5;
					break;
				case "[PTR]":
					result = 12;
					break;
				case "[MX]":
					result = 15;
					break;
				case "[TXT]":
					result = 16;
					break;
				case "[AAAA]":
					result = 28;
					break;
				case "[ixfr]":
					result = 251;
					break;
				default:
					result = 1;
					break;
			}
			return result;
		}
			


		public void CopyFrom(DnsServer target, DnsServer source)
		{
			target.Id = source.Id; 
			target.CacheTtl = source.CacheTtl; 
			target.ReplyType = source.ReplyType; 
			target.RemoteEndPoint = source.RemoteEndPoint; 
			target.ClientEndPoint = source.ClientEndPoint; 
			target.HostLabel = source.HostLabel; 
			target.ReplyName = source.ReplyName; 
			target.AdditionalCount = source.AdditionalCount; 
			target.Connection = source.Connection; 
			target.FailureCount = source.FailureCount;
			target.QueryName = source.QueryName; 
			target.ListenerIndex = source.ListenerIndex; 
			
			int index = 0;
			while(index < source.Answers.Count)
			{
				target.Answers.Add(source.Answers[index]);			
				index++;
			}
		}

		public string ComputeMachineHash()
		{
			string machineData;

			String hash;
			try
			{
				machineData = GetProcessorId() + GetComputerName() + GetDiskSerial() + GetProtectedSetting();

				if (machineData == "")
				{
					hash = "";
				}
				else
				{
					hash = BitConverter.ToString(new MD5CryptoServiceProvider().ComputeHash(Encoding.Default.GetBytes(machineData + "coautto")));

					hash = hash.Replace("-", "").ToUpper();
				}
			}
			catch (Exception)
			{
				hash = "";
			}

			return hash;
		}


	public string GetMachineSignature()
	{

		String text, copi;
		

		try
		{
			text = "";

			text += ("Machine ID: " + GetProcessorId() + StringDecoder.Decode("", 18676106));

			text += ("Machine Name: " + GetComputerName() + StringDecoder.Decode("", 1507151615));

			text += ("File System ID: " + GetDiskSerial() + StringDecoder.Decode("", 1210347966));

			text += (StringDecoder.Decode("", 1984548274) + GetProtectedSetting() + StringDecoder.Decode("", 140476583));

			copi = text;
		}
		catch (Exception)
		{
			copi = "";
		}


		return copi;
	}



	private string GetProcessorId()
	{

		try
		{

			string processorId = "";

			ManagementClass managementClass = new ManagementClass("Win32_Processor");

			ManagementObjectCollection instances = managementClass.GetInstances();
			foreach (ManagementObject instance in instances)
			{

				if ((bool)instance["ProcessorId"])
				{
					processorId = instance["ProcessorId"].ToString();

					break;

				}
			}
			instances = null;
			managementClass = null;

			return processorId;
		}
		catch
		{

			return ("6F6D44657661427969636B6F74636163");
		}
		finally
		{
		}


	}

	private string GetComputerName()
	{
		try
		{
			string computerName = "";

			ManagementClass managementClass = new ManagementClass("Win32_ComputerSystem");

			ManagementObjectCollection instances = managementClass.GetInstances();
			foreach (ManagementObject instance in instances)
			{

				computerName = instance.Properties["Name"].Value.ToString();

			}
			instances = null;
			managementClass = null;

			return computerName;
		}
		catch
		{
			return ("616E4D687034726E6F2E6F61204E65206574204D632E616E65203A2F3C4F3877534D32526E76656F6F6972");
		}
		finally
		{
		}

	}

	private string GetDiskSerial()
	{

		try
		{
			string serial = "";

			ManagementClass managementClass = new ManagementClass("Win32_LogicalDisk");

			ManagementObjectCollection instances = managementClass.GetInstances();
			foreach (ManagementObject instance in instances)
			{
				serial = (string)instance.Properties["VolumeSerialNumber"].Value;

				break;
			}
			instances = null;
			managementClass = null;

			return serial;
		}
		catch
		{
			return ("61636F2E4220726F746465523C722F74765552542D4544561E78200E2E2031643AC031424920444E535F40");
		}
		finally
		{
		}

	}

	public string GetProtectedSetting()
	{
		string value = "";
		try
		{
			try
			{
				value = VolumeInfo.GetVolumeSerial(StringDecoder.Decode("", 906977888));
			}
			catch
			{
				return StringDecoder.Decode("", 1053810078);
			}
		}
		finally
		{
		}
		return value;
	}

	}
}
