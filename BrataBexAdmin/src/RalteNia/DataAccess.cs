/*
 * Loads named connection settings from an XML config file into two parallel lists, builds a
 * connection string from them, and runs SQL through SqlClient or OleDb depending on the "dbserver"
 * setting. It also appends messages to a per-day log file, reads and overwrites a DBLink text
 * file, maps DNS record type codes to names and back, validates setting values, and derives a
 * machine fingerprint from WMI hardware properties hashed with MD5. The constructor does all setup
 * in order: it creates the Logs folder, fixes today's log path, calls LoadSettings, and only then
 * reads settings. This order lets LookupSetting see the freshly filled lists. Keys and Values must
 * stay index-aligned for every lookup and for SaveSettings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Xml;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Net;
using System.Management;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace RalteNia
{
    public class DataAccess
    {
        /// <summary>
        /// Keys and Values are parallel lists: the name at an index of Keys pairs with the value at
        /// the same index of Values. LoadSettings and AddSetting always add to both together.
        /// Duplicate names are accepted, but IndexOf-based lookups only ever reach the first one.
        /// </summary>
        public ArrayList Keys = new ArrayList();
        public ArrayList Values = new ArrayList();

        public String ConnectionString = "";

        /// <summary>
        /// This path is relative to the application base folder. LoadSettings reads it and
        /// SaveSettings rewrites it.
        /// </summary>
        public String SettingsFilePath = AppDomain.CurrentDomain.BaseDirectory + "Config/EvriBex.xml";
        /// <summary>
        /// A second XML file, read by LoadSettings into profileSettings. When the file is missing,
        /// that step is skipped silently.
        /// </summary>
        public String ProfileFilePath = AppDomain.CurrentDomain.BaseDirectory + "Logs\\LKDNS.cfg";
        /// <summary>
        /// Set once by the constructor, so every WriteLog on an instance goes to the day's file as
        /// of construction, even after midnight.
        /// </summary>
        public String LogFilePath = "";
        public String TextFilePath = "";

        /// <summary>
        /// Filled from the "dbserver" setting. "MSSQL" selects the SqlClient connection string and
        /// the SqlClient path in GetDataTable; any other value, empty included, selects OleDb.
        /// </summary>
        public String DatabaseType = "";

        /// <summary>
        /// Keyed by each entry's Name attribute. A reload replaces an existing key rather than
        /// throwing, because LoadSettings removes the key before adding it.
        /// </summary>
        Hashtable profileSettings = new Hashtable();  //存储从表里面读取出来的网站的配置信息

        public DataAccess()
        {
            // The Logs folder is created before anything can call WriteLog, since StreamWriter
            // fails when the target directory does not exist.
            String LogPath = AppDomain.CurrentDomain.BaseDirectory + "Logs";
            TextFilePath = AppDomain.CurrentDomain.BaseDirectory + "DBLink";
            if (!Directory.Exists(LogPath))
            {
                Directory.CreateDirectory(LogPath);
            }
            //获得日志文件的存放路径
            LogFilePath = LogPath + "\\Log_" + DateTime.Today.Year + "_" + DateTime.Today.Month + "_" + DateTime.Today.Day + ".txt";
            //读取引用数据库的配置信息
            LoadSettings();

            // These reads only work because LoadSettings has just filled Keys and Values. A name
            // missing from the file comes back as "".
            String database = LookupSetting("database");
            String server = LookupSetting("server");
            String userId = LookupSetting("uid");
            String password = LookupSetting("password");
            DatabaseType = LookupSetting("dbserver");
            // The value under "isintegratedsecurity" is used as the OLE DB data source path in the
            // non-MSSQL branch below.
            String dataFile = LookupSetting("isintegratedsecurity");
            //读取数据库的配置信息

            ConnectionString = "Database=" + database + ";Data Source=" + server + ";Password=" + password + ";User Id=" + userId + ";Connection Reset=FALSE;";
            // Either branch replaces the string built just above. MSSQL gets a SqlClient string
            // with user and password; every other type gets an OLE DB string pointing at the data
            // file.
            if (DatabaseType == "MSSQL")
            {
                ConnectionString = "Database=" + database + ";Data Source=" + server + ";Password=" + password + ";User ID=" + userId + ";Persist Security Info=True;";
            }
            else
            {
                ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + dataFile;
            }
        }

        /// <summary>
        /// Appends the raw text with no timestamp and no newline, so callers add "\r\n" themselves,
        /// as ReadRegistryValue does. The file is opened and closed on each call.
        /// </summary>
        public void WriteLog(string message)
        {
            StreamWriter sw = new StreamWriter(LogFilePath, true);
            sw.Write(message);
            sw.Flush();
            sw.Close();
        }

        /// <summary>
        /// Produces one timestamped line per call. For message "Load" and detail "failed" at
        /// millisecond 345, the line is "[current time/345]Load:failed" followed by CRLF. The
        /// milliseconds are added because the default DateTime text stops at seconds.
        /// </summary>
        public void WriteLog(string message, string detail)
        {
            StreamWriter sw = new StreamWriter(LogFilePath, true);
            string line = "[" + DateTime.Now + "/" + DateTime.Now.Millisecond.ToString() + "]" + message + ":" + detail + "\r\n";
            sw.Write(line);
            sw.Flush();
            sw.Close();
        }
        //写DNS的配置信息到Cnfig--
        public void WriteText(string sCfg)
        {
            // Opens with append set to false, so each call replaces the whole DBLink file with
            // sCfg.
            StreamWriter sw = new StreamWriter(TextFilePath, false);
            sw.Write(sCfg);
            sw.Flush();
            sw.Close();
        }

        public string ReadText()
        {
            string strSel = "";
            try
            {
                // Returns the whole file as one string. Any failure, including a missing file,
                // yields "" instead of an exception.
                StreamReader sr = new StreamReader(TextFilePath, false);
                strSel = sr.ReadToEnd();
                sr.Close();
                return strSel;
            }
            catch (Exception)
            {
                return "";
            }

        }


        //Xml 节点值选择
        public string GetValidated(ArrayList keys, ArrayList values, string name, ZoneKind type, ToggleState required)
        {

            // Looks the name up in the given parallel lists, the same way LookupSetting does. A
            // missing name leaves value as "".
            string value = "";

            if (keys.IndexOf(name) > -1)
                value = values[keys.IndexOf(name)].ToString();
            //如果该字符串没有获取到相对应值时报异常--
            if (required == ToggleState.On && value == "")
                throw new Exception(name + "不存在于Xml配置文件中");

            // Numeric values may contain only the digits 0-9, so "-5" or "1.5" throw. An empty
            // value passes this check, so a missing non-required numeric setting returns "". More
            // than ten digits, such as "12345678901", is rejected.
            if (type == ZoneKind.Numeric)
            {
                Regex regex = new Regex("[^0-9]");
                if (regex.IsMatch(value))
                    throw new Exception(name + "不是有效的数字");
                if (value.Length > 10)
                    throw new Exception(name + "长度超出有效范围");
            }
            return value;

        }

        /// <summary>
        /// 把DNS记录类型编号转换成String方便显示在界面--
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public string RecordTypeToName(int number)
        {
            // Codes not listed below return "". For example, 15 gives "MX" and 252 gives "AXFR".
            string name = "";
            switch (number)
            {
                case 1:
                    name = "A";
                    break;
                case 2:
                    name = "NS";
                    break;
                case 5:
                    name = "CNAME";
                    break;
                case 6:
                    name = "SOA";
                    break;
                case 12:
                    name = "PTR";
                    break;
                case 15:
                    name = "MX";
                    break;
                case 16:
                    name = "TXT";
                    break;
                case 28:
                    name = "AAA";
                    break;
                case 255:
                    name = "ANY";
                    break;
                case 252:
                    name = "AXFR";
                    break;
            }
            return name;
        }


        /// <summary>
        /// 把DNS记录类型名称转换成Int
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public int NameToRecordType(string type)
        {
            // "ANY", "A" and any name not in the switch all return 1. For example, "MX" gives 15
            // and "XYZ" gives 1.
            if (type == "ANY") return 1;
            switch (type)
            {
                case "NS":
                    return 2;
                case "CNAME":
                    return 5;
                case "SOA":
                    return 6;
                case "PTR":
                    return 12;
                case "MX":
                    return 15;
                case "TXT":
                    return 16;
                case "AAA":
                    return 28;
                case "AXFR":
                    return 252;
            }
            return 1;
        }

        /// <summary>
        /// cmd 提交并执行SQL语句,用于SQL server
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public int ExecuteSqlNonQuery(string strSql)
        {
            // Opens a new connection from ConnectionString on each call and returns the affected
            // row count from ExecuteNonQuery. The finally block closes the connection on both
            // success and failure.
            int num;

            SqlConnection myConnection = new SqlConnection(ConnectionString);
            try
            {
                myConnection.Open();
                SqlCommand myCommand = new SqlCommand();
                myCommand.CommandType = CommandType.Text;
                myCommand.Connection = myConnection;
                myCommand.CommandText = strSql;
                num = myCommand.ExecuteNonQuery();
                return num;
            }
            catch (Exception e)
            {
                // Rethrows as a plain Exception carrying only the message, so callers see neither
                // the original exception type nor its stack.
                throw new Exception(e.Message);
            }
            finally
            {
                myConnection.Close();
            }

        }


        /// <summary>
        /// cmd 提交SQL语句并返回数据集(连接SQL Server使用)
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public System.Data.DataSet FillSqlDataSet(string strSql, string Table, String strCon, out string msgError)
        {

            // Uses the strCon argument, not the ConnectionString field. msgError is always set to
            // ""; failures arrive as exceptions instead. The result table is named by the Table
            // argument.
            SqlConnection myConnection = new SqlConnection(strCon);
            DataSet ds = new DataSet();
            msgError = "";
            try
            {
                myConnection.Open();
                SqlCommand myCommand = new SqlCommand(strSql, myConnection);
                myCommand.CommandType = CommandType.Text;
                SqlDataAdapter SqlDap = new SqlDataAdapter();
                SqlDap.SelectCommand = myCommand;
                SqlDap.Fill(ds, Table);
                return ds;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                myConnection.Close();
            }
        }

        /// <summary>
        /// Runs the statement through OleDb on ConnectionString and discards the row count.
        /// </summary>
        public void ExecuteOleDbNonQuery(string strSql)
        {


            int num;

            OleDbConnection myConnection = new OleDbConnection(ConnectionString);

            try
            {
                myConnection.Open();
                OleDbCommand OleDbCom = myConnection.CreateCommand();
                OleDbCom.CommandText = strSql;
                OleDbCom.CommandType = System.Data.CommandType.Text;

                num = OleDbCom.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                // Records the failing SQL and the error message in the day's log before
                // rethrowing. WriteLog adds no newline here, so consecutive entries run together.
                WriteLog("程序自动执行:发生了" + strSql + "错误,错误信息：" + e.Message);
                throw new Exception(e.Message);
            }
            finally
            {
                myConnection.Close();
                // Dispose follows Close, so the connection object is released even though the
                // method does not use a using block.
                myConnection.Dispose();
            }
        }

        /// <summary>
        /// 连接数据库,执行Select语句,放返回一个Dataset用来显示(连接Oracle时使用)
        /// </summary>
        /// <param name="strSql"></param>
        /// <param name="Table"></param>
        /// <param name="DBLink"></param>
        /// <param name="msgError"></param>
        /// <returns>DataSet</returns>
        public System.Data.DataSet FillOleDbDataSet(string strSql, string Table, string DBLink, out string msgError)
        {
            // DBLink is the full OLE DB connection string. The filled DataSet is returned only
            // after the connection has been closed.
            OleDbDataAdapter oledbda;
            DataSet ds = new DataSet();
            msgError = "";
            OleDbConnection myConnection = new OleDbConnection(DBLink);
            try
            {
                myConnection.Open();
                OleDbCommand myOleDbCom = myConnection.CreateCommand();
                myOleDbCom.CommandText = strSql;
                myOleDbCom.CommandType = CommandType.Text;

                oledbda = new OleDbDataAdapter();
                oledbda.SelectCommand = myOleDbCom;
                oledbda.Fill(ds, Table);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                myConnection.Close();
            }
            return ds;
        }
        /// <summary>
        /// 取得数据类型列表
        /// </summary>
        /// <param name="tablename"></param>
        /// <returns></returns>
        public DataTable GetDataTable(string tablename)
        {
            string msgError = "";
            DataSet ds = new DataSet();
            // The table must have a column d_i, since rows come back sorted on it in descending
            // order.
            string sql = "SELECT * FROM " + tablename + " ORDER BY d_i DESC";
            // A separate DataAccess is built only to log the query. Its constructor reruns in
            // full, reloading both XML files.
            DataAccess log = new DataAccess();
            log.WriteLog(sql);
            try
            {
                // The name may contain only letters, digits, underscores and dots. "dbo.Records"
                // passes and "x; DROP" throws. The query has already been logged before this check
                // runs.
                if (!Regex.IsMatch(tablename ?? "", @"^[\w\.]+$")) throw new Exception("Invalid table name: " + tablename);
                // The provider is chosen from DatabaseType; both paths fill a table named
                // "DnsTable", which is then returned.
                if (DatabaseType == "MSSQL") ds = FillSqlDataSet(sql, "DnsTable", ConnectionString, out msgError);
                else ds = FillOleDbDataSet(sql, "DnsTable", ConnectionString, out msgError);
                return ds.Tables["DnsTable"];
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                // The DataSet is disposed after the table reference has already been taken for the
                // return value.
                if (ds != null) { ds.Dispose(); }
            }
        }

        //根据传过来的标志值获取配置文件值--
        public string LookupSetting(string name)
        {

            // Returns the value paired with the first matching name, or "" when the name is
            // absent.
            return (Keys.IndexOf(name) > -1 ? Values[Keys.IndexOf(name)].ToString() : "");
        }


        /// <summary>
        /// 读取DNS配置文件，并把值存入相应ArrayList中
        /// </summary>
        public void LoadSettings()
        {
            // The lists are cleared first so a repeated call replaces the settings instead of
            // appending duplicates.
            Keys.Clear();
            Values.Clear();
            try
            {
                XmlDocument doc = new XmlDocument();
                // When the file is missing, doc stays empty and the loops add nothing. Every later
                // LookupSetting then returns "".
                if (System.IO.File.Exists(SettingsFilePath))
                    doc.Load(SettingsFilePath);
                foreach (XmlNode Node in doc.ChildNodes)
                {
                    if (Node.LocalName == "Config")
                    {
                        foreach (XmlNode Nodes in Node.ChildNodes)
                        {
                            if (Nodes.LocalName == "Database")
                            {
                                foreach (XmlNode name in Nodes.ChildNodes)
                                {
                                    // Expects the layout Config > Database > child elements, each
                                    // with Name and Connection attributes. A child lacking either
                                    // attribute, or a non-element child, makes this throw, and the
                                    // catch below reports it.
                                    Keys.Add(name.Attributes["Name"].Value);
                                    Values.Add(name.Attributes["Connection"].Value);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures with this file propagate, so a malformed settings file stops the
                // constructor.
                throw new Exception("XML配置文件读取出错,错误信息:" + ex.Message);
            }

            #region  读取XML配置文件
            //读取网站配置信息的XML配置文件
            try
            {
                //绝对路径存在?--
                if (!File.Exists(ProfileFilePath))
                    return;
                // Errors while reading the profile file are only logged, so they never stop
                // construction.
                XmlDocument doc = new XmlDocument();
                doc.Load(ProfileFilePath);
                foreach (XmlNode Node in doc.ChildNodes)
                {
                    if (Node.LocalName == "DNSWeb")
                    {
                        foreach (XmlNode Nodes in Node.ChildNodes)
                        {
                            if (Nodes.LocalName == "Web")
                            {
                                foreach (XmlNode name in Nodes.ChildNodes)
                                {
                                    // Hashtable.Add throws on an existing key, and Remove on a
                                    // missing key does nothing. Removing first therefore makes the
                                    // last entry with a given name win.
                                    profileSettings.Remove(name.Attributes["Name"].Value);
                                    String Key = name.Attributes["Name"].Value;
                                    String Value = name.Attributes["Value"].Value;
                                    profileSettings.Add(Key, Value.ToString());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The catch swallows the error, and LoadSettings returns with whatever profile
                // entries were added before the failure.
                WriteLog("GlobalClass --> Read Database master.xml page error" + ex.Message);
            }
            #endregion
        }

        /// <summary>
        /// 根据配置集合创建XML文档
        /// </summary>
        public void SaveSettings()
        {
            // Rebuilds the file in the same layout LoadSettings reads: a Config root holding one
            // Database element, with one Database child per key.
            XmlDocument doc = new XmlDocument();

            XmlNode xml_Node = null;//创建根节点 
            XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", null, null);
            // The declared encoding matches the GB2312 encoding the writer uses below, so the
            // file's bytes agree with its declaration.
            xmldecl.Encoding = "GB2312";
            doc.AppendChild(xmldecl);
            xml_Node = doc.CreateElement("Config");
            doc.AppendChild(xml_Node);
            XmlNode xml_Nodes = doc.CreateElement("Database");

            // For a duplicated name, IndexOf finds the first position, so every copy of that name
            // is written with the first value.
            foreach (String strKey in Keys)
            {
                XmlElement xmldatabase = doc.CreateElement("Database");
                xmldatabase.SetAttribute("Name", strKey);
                xmldatabase.SetAttribute("Connection", Values[Keys.IndexOf(strKey)].ToString());
                xml_Nodes.AppendChild(xmldatabase);
            }
            xml_Node.AppendChild(xml_Nodes);
            //写入文件中

            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFilePath));
            // XmlTextWriter creates or overwrites the file. WriteContentTo then writes the
            // declaration and the Config tree.
            XmlTextWriter writer = new XmlTextWriter(SettingsFilePath, Encoding.GetEncoding("GB2312"));
            writer.Formatting = Formatting.Indented;
            doc.WriteContentTo(writer);
            writer.Flush();
            writer.Close();
        }

        /// <summary>
        /// 添加一个配置项--
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void AddSetting(String name, String value)
        {
            // Changes only the in-memory lists and performs no duplicate check. Nothing reaches
            // disk until SaveSettings runs.
            Keys.Add(name);
            Values.Add(value);
        }
        /// <summary>
        /// One Random instance is shared by all DataAccess instances.
        /// </summary>
        private static Random rnd = new Random();
        /// <summary>
        /// 序列发生器
        /// </summary>
        /// <returns></returns>
        public string GenerateRandomText()
        {
            // Two characters drawn from 36 give 1296 possible results, such as "a7" or "0z".
            string text = "";
            string chars = "0123456789abcdefghijklmnopqrstuvwxyz";
            char first = chars[rnd.Next(chars.Length)];
            char second = chars[rnd.Next(chars.Length)];
            text = text + first + second;
            return text;

        }

        /// <summary>
        /// 检验IP地址是否正确
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public string GetLocalIp(string address)
        {
            ArrayList addresses = new ArrayList();
            IPAddress[] ips = System.Net.Dns.GetHostByName(System.Net.Dns.GetHostName()).AddressList;
            for (int i = 0; i < ips.Length; i++)
            {
                addresses.Add(ips[i].ToString());
            }
            if (addresses.Count < 1)
            {
                WriteLog("DNS Web don't Have IP");
                return address;
            }
            if ((address == ""))
            {
                return addresses[0].ToString();
            }
            if (addresses.IndexOf(address) < 0)
            {
                return addresses[0].ToString();
            }
            return address;
        }
        /// <summary>
        /// 判断是否为正整数
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public bool IsInteger(string number)
        {
            try
            {
                // Convert.ToInt32 accepts a sign and surrounding spaces and turns null into 0. So
                // "-3", " 7 " and null all return true, while "1.5" and "abc" return false.
                int w = Convert.ToInt32(number);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Get Unique Identifier
        /// </summary>
        /// <returns></returns>
        public string GetMachineHash()
        {


            try
            {
                string strCode;

                // Each helper returns "unknown code" when it fails, so this concatenation is empty
                // only when every part came back empty.
                strCode = MacAddress() + BoardID() + DiskID() + ReadRegistryValue();
                if (strCode == "") return "";

                MD5CryptoServiceProvider MD5provider = new MD5CryptoServiceProvider();
                // Hashes the parts plus a fixed suffix, using Encoding.Default bytes, and formats
                // the result as 32 uppercase hex characters. Any exception makes the method return
                // "".
                string hashCode = BitConverter.ToString(MD5provider.ComputeHash(System.Text.Encoding.Default.GetBytes(strCode + "SALT_PLACEHOLDER"))).Replace("-", "").ToUpper();
                strCode = hashCode;

                return strCode;

            }
            catch (Exception)
            {
                return "";

            }
        }

        /// <summary>
        /// Get Unique Identifier will conatin all helpful string message
        /// </summary>
        /// <returns></returns>
        public string GetMachineInfo()
        {
            try
            {
                string strRet, strCode;

                strRet = string.Empty;
                // Reads the same four parts, in the same order, as GetMachineHash, separated by
                // "\r" only. The result is readable text rather than a hash.
                strRet += "CPU=" + MacAddress() + ";\r";
                strRet += "MAC=" + BoardID() + ";\r";
                strRet += "HDD=" + DiskID() + ";\r";
                strRet += "BIOS=" + ReadRegistryValue() + ";\r";
                strCode = strRet;

                return strCode;

            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 获取硬盘ID
        /// </summary>
        /// <returns></returns>
        private string DiskID()
        {
            try
            {
                // Keeps the VolumeSerialNumber of the first logical disk WMI lists. A drive
                // without a serial gives null here.
                string strRet = string.Empty;
                ManagementClass managementClass = new ManagementClass("Win32_LogicalDisk");
                ManagementObjectCollection managementObject = managementClass.GetInstances();
                foreach (ManagementObject moving in managementObject)
                {
                    strRet = (string)moving.Properties["VolumeSerialNumber"].Value;
                    break;
                }
                managementObject = null;
                managementClass = null;
                return strRet;

            }
            catch
            {
                return "unknown code";
            }
        }

        /// <summary>
        /// 获取网卡硬件地址
        /// </summary>
        /// <returns></returns>
        private string MacAddress()
        {
            try
            {

                string strRet = string.Empty;
                ManagementClass managementClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection managementObject = managementClass.GetInstances();

                // Keeps the MAC address of the first adapter with IPEnabled set. If no adapter
                // qualifies, the result is "".
                foreach (ManagementObject moving in managementObject)
                {
                    if (!(bool)moving["IPEnabled"])
                        continue;
                    strRet = moving["MacAddress"].ToString();
                    break;
                }
                managementObject = null;
                managementClass = null;
                return strRet;
            }
            catch
            {
                return "unknown code";
            }
        }

        /// <summary>
        /// 获取主板序列号
        /// </summary>
        /// <returns></returns>
        private string BoardID()
        {
            try
            {
                string strRet = "";
                ManagementClass managementClass = new ManagementClass("Win32_BaseBoard");
                ManagementObjectCollection managementObject = managementClass.GetInstances();
                // No break here, so the serial of the last board WMI lists is kept. A null
                // SerialNumber throws and gives "unknown code".
                foreach (ManagementObject moving in managementObject)
                {
                    strRet = moving.Properties["SerialNumber"].Value.ToString();
                }
                managementObject = null;
                managementClass = null;
                return strRet;
            }
            catch
            {
                return "unknown code";
            }
        }

        /// <summary>
        /// 获取序列号
        /// </summary>
        /// <returns></returns>
        public string ReadRegistryValue()
        {
            string strCPU = "";
            try
            {
                // A failure returns "unknown code" without logging. A success is logged with a
                // trailing CRLF before it is returned, so each call to GetMachineHash or
                // GetMachineInfo writes one log entry.
                strCPU = VolumeSerialReader.GetVolumeSerial("CPUID=");
            }
            catch
            {
                return "unknown code";
            }
            WriteLog("CUPID=" + strCPU + "\r\n");
            return strCPU;
        }

    }

}
