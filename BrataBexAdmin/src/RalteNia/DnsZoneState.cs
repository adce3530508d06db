using System.Collections;

namespace RalteNia
{
	/// <summary>
	/// MyDNS服务器配置_EvriBex.exe的Admin程序
	/// </summary>
	public class DnsZoneState
	{
        public string PrimaryName = "";
        public string AdminName = "";

        public ArrayList Records = new ArrayList();
        public ArrayList Hosts = new ArrayList();

		public DnsZoneState()
		{
		}
        /// <summary>
		/// 清楚数据
		/// </summary>
		public void Reset()
		{
            this.PrimaryName = "";
            this.AdminName = "";
            this.Hosts.Clear();
            this.Records.Clear();
		}
	}
}
