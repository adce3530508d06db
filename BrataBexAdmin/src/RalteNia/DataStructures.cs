using System;

namespace RalteNia
{
	public class ResolverSettings
	{
		public string DefaultDomain = "EvriBexAccount";//账号
        public string Server = "";//本服解析用户名
        public string Zone = "";//通讯口密码
		public string KeyFile="";//确认密码
		public string Contact="";//上级主机
		public string Label="evribex.yourorgansition.com";//此服解析域名
		public string Email="";//上级主机1
		public string Path="";//上级主机2
        public string Prefix = "";//所属账户帐号
		public string Suffix="";//所属账户密码
		public ResolverSettings()
		{

		}
	}
	public class ServerSettings
	{
        public string DefaultDomain = "XL1234";//新增子域名
        public string Port = "";//本服双向主机
		public string Host="";//解析数据
		public string Owner="";//解析数据添加修改,区分新增_修改
		public string Data="";//上级数据添加修改,区分新增_修改
		public string ConfigPath="";//本服双向主机添加修改,区分新增_修改
		public string ListenAddress="";//单行数据添加修改,区分新增_修改
        public ServerSettings()
		{

		}
	}
	/// <summary>
	/// Settings and Entries are created with the object. Timestamp is DateTime.MinValue until
	/// assigned.
	/// </summary>
	public class QueryCache
	{
        public global::System.DateTime Timestamp;
		public ResolverSettings Settings=new ResolverSettings();
		public System.Collections.ArrayList Entries=new System.Collections.ArrayList();

	}
	public class CacheRecord
	{
		public byte[] Payload;
        public global::System.DateTime Timestamp;
		public string Name="";
		public int Version=1;
		private int counter=0;
		public bool IsCached=false;
		public System.Collections.ArrayList Records=new System.Collections.ArrayList();
		public System.Collections.ArrayList Answers=new System.Collections.ArrayList();

	}
    public class RecordInfo
	{
        public global::System.DateTime Timestamp;
        public string Name = "";
        public int Ttl = 1;
        public int Refresh = 1;
	}
	public class SrvRecord
	{
		public int Priority=0;
        public int Weight = 1;
        public int Port = 1;
        public string Host = "";
        public string Target = "";
		public string Protocol="";
	}
	public class SoaRecord
	{
		public int Serial=0;
		public int Revision=1;
        public int Flags = 1;
        public string PrimaryServer = "";
		public long Refresh=3600;
		public string ResponsibleMail="";
		public int Mode=0;
		public long Increment=1;
		public long MinimumTtl=36000;
		public long Retry=7200;
		/// <summary>
		/// Read as seconds, as SOA timers are: Refresh 3600 is 1 hour, Retry 7200 is 2 hours,
		/// MinimumTtl 36000 is 10 hours, and Expire 5184000 is 60 days.
		/// </summary>
		public long Expire=5184000;
		public long NegativeTtl=36000;
	}
	public class ZoneTransferState
    {
        /// <summary>
        /// Reset does not touch Host, Buffer, Class, RecordHeader, RecordFooter, State, Socket,
        /// Sequence, StartTime or EndTime. New fields need adding here if they must be cleared.
        /// </summary>
        public void Reset()
        {

			this.Id=1;
			this.Flags=1;
			this.Retries=0;
			this.Offset=0;
			this.Cursor=0;
			this.Count=0;
			this.IsRunning=false;
			this.Type=1;
			this.Password="";
			this.Options=0;
			// 36000 seconds is 10 hours, the same as the field initializer.
			this.TimeoutSeconds=36000;
			this.Answers.Clear();
			this.Queue.Clear();
			// Request and Response are zeroed in place, so they keep their 514-byte length. Buffer
			// keeps its contents.
			Array.Clear(this.Request, 0, this.Request.Length);
			Array.Clear(this.Response, 0, this.Response.Length);
			this.ReadOffset=0;
			this.WriteOffset=0;
			this.PacketCount=0;
			this.ByteCount=0;
			this.LocalEndPoint=null;
			this.LastError="";
			this.RemoteEndPoint=null;
			this.ZoneName="";
        }

		public int Id=1;
		public int Flags=1;
		public int Retries=0;
		public int Offset=0;
		public int Cursor=0;
		public int Count=0;
		public bool IsRunning=false;
		public int Type=1;
		public string Password="";
		public int Options=0;
		public int TimeoutSeconds=36000;
		public string Host="";
		public System.Collections.ArrayList Answers=new System.Collections.ArrayList();
		public System.Collections.ArrayList Queue=new System.Collections.ArrayList();
		public byte[] Request=new byte[514];
		public byte[] Response=new byte[514];
		public byte[] Buffer=new byte[514];
		public int ReadOffset=0;
		public int WriteOffset=0;
		public int PacketCount=0;
		public int ByteCount=0;
		public int Class;
		public SrvRecord RecordHeader=new SrvRecord();
		public SrvRecord RecordFooter=new SrvRecord();
		public System.Net.IPEndPoint LocalEndPoint=null;
		public TransferStatus State=TransferStatus.Idle;
		public string LastError="";
        public global::System.Net.Sockets.Socket Socket = null;
        public global::System.Net.IPEndPoint RemoteEndPoint;
        public string ZoneName = "";
		public int Sequence=0;
        public System.DateTime StartTime;
        public System.DateTime EndTime;

	}
	public enum ZoneKind
	{
		Primary=0,
		Secondary=1,
		Numeric=2
	}
	public enum ToggleState
	{
		Disabled=0,
		Enabled=1,
		On=2
	}
    public enum TransferStatus
	{
		Idle=0,
		Connecting=1,
		Transferring=2,
		Completed=3,
		Failed=4,
		Cancelled=5
	}
}
