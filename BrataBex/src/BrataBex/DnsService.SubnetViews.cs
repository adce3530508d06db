using System;
using System.Configuration.Install;
using System.ServiceProcess;

namespace BrataBex {
	public partial class DnsService : System.ServiceProcess.ServiceBase {

		public void ApplySubnetMapping(DnsServer server) {
			try {
				string address = server.LocalEndPoint.Address.ToString();
				string[] parts = address.Split(new char[]{'.'});
				long ipValue = Convert.ToInt64(parts[0]) << 24
						| Convert.ToInt64(parts[1]) << 16
						| Convert.ToInt64(parts[2]) << 8
						| Convert.ToInt64(parts[3]);
				for (int i = 0; i < hostEntries.Count; i++) {
					ElapsedTracker entry = (ElapsedTracker) hostEntries[i];
					long shifted = ipValue >> 32 - entry.Attempts;
					if (shifted == entry.ElapsedTicks >> 32 - entry.Attempts) {
						server.SocketTimeout = entry.Limit;
						logger.WriteExceptionLog ("mask " + ipValue
														+ " dmask " + entry.ElapsedTicks
														+ " matched");
						break;
					}
				}
				logger.WriteExceptionLog ("zone + ip + "
												+ server.LocalEndPoint.Address
												+ " +name " + server.SocketTimeout
												+ " mask " + ipValue + " ");
			} catch (System.Exception ex) {
				logger.WriteExceptionLog ("adapatation zone: " + ex.Message + " wrong name");
			}
		}
	}
}
