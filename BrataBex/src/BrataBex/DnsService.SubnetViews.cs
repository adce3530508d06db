/*
 * Picks a DNS view by matching the client's IPv4 address against subnets in list order; the first
 * match sets query.View, and errors are logged, not thrown.
 */
using System;
using System.Configuration.Install;
using System.ServiceProcess;

namespace BrataBex {
	public partial class DnsService : System.ServiceProcess.ServiceBase {

		public void ApplySubnetMapping(DnsServer query) {
			try {
				string address = query.ClientEndPoint.Address.ToString();
				string[] parts = address.Split(new char[]{'.'});
				long ipValue = Convert.ToInt64(parts[0]) << 24
						| Convert.ToInt64(parts[1]) << 16
						| Convert.ToInt64(parts[2]) << 8
						| Convert.ToInt64(parts[3]);
				for (int i = 0; i < subnets.Count; i++) {
					ElapsedTracker entry = (ElapsedTracker) subnets[i];
					// Subtraction binds before the shift, so a /24 entry drops the low 8 bits on
					// both sides.
					long shifted = ipValue >> 32 - entry.MaskBits;
					if (shifted == entry.Network >> 32 - entry.MaskBits) {
						query.View = entry.View;
						logger.WriteExceptionLog ("mask " + ipValue
														+ " dmask " + entry.Network
														+ " matched");
						break;
					}
				}
				logger.WriteExceptionLog ("zone + ip + "
												+ query.ClientEndPoint.Address
												+ " +name " + query.View
												+ " mask " + ipValue + " ");
			} catch (System.Exception ex) {
				// An address without four dotted parts ends up here, leaving View unchanged.
				logger.WriteExceptionLog ("adapatation zone: " + ex.Message + " wrong name");
			}
		}
	}
}
