/*
 * Checks whether the service's registration is valid, and writes a readable dump of a DNS packet
 * to the logs. ResolveRecord builds one string from the registration settings, hashes it with
 * CryptoService and checks the hash against a fixed text, using Directory as the salt. Any failure
 * gives false. DumpPacket reads the 12-byte header, then each question, then each answer,
 * authority and additional record. Every read is guarded by HasBytes, and the whole text goes to
 * both the exception log and the daily log.
 */
using System;
using System.Net;
using System.Text;
using System.ServiceProcess;

namespace BrataBex
{
    public partial class DnsService : ServiceBase
    {
        /// <summary>
        /// Returns true only when the hash of the registration string matches. Each way of failing
        /// logs a reason and returns false, and exceptions are caught.
        /// </summary>
        private bool ResolveRecord()
        {
            string ah = null;
            try
            {
                // An empty ExpiryDate means no expiry. A value that Convert.ToDateTime cannot
                // parse throws, and the catch below turns that into false.
                if (ExpiryDate != "")
                {
                    if (DateTime.Today > Convert.ToDateTime(ExpiryDate))
                    {
                        logger.WriteExceptionLog("Registration Key Has Expired.");
                        // This throw lands in the method's own catch, so an expired key writes two
                        // log entries and returns false.
                        throw (new Exception("Registration key expired."));
                    }
                }

                ah = "";
                // When DomainName equals this decoded value, the hash of the machine becomes the
                // base string. Otherwise TimeoutText is used if it is set, and Domain if it is
                // not.
                if (DomainName == StringDecoder.Decode("", 2108002346))
                {
                    ah = logger.ComputeMachineHash();
                    logger.WriteDebugLog("The END of your dynamic dns generation program. " + ah + " should have been displayed.  This service requires your registration in order to properly run.");
                }
                else if (TimeoutText != "")
                {
                    ah = TimeoutText;
                    // TimeoutText is rejected unless it contains Domain somewhere in it.
                    if (TimeoutText.IndexOf(Domain) < 0)
                    {
                        logger.WriteExceptionLog("", "Your registration failed because the registration key and the registration email address do not match.");
                        return false;
                    }
                }
                else
                {
                    ah = Domain;
                }

                // Domain can itself be empty, so an empty base string is still possible here and
                // is refused.
                if (ah == "")
                {
                    logger.WriteExceptionLog("", StringDecoder.Decode("", 2004565507));
                    return false;
                }

                // The order and the marker texts here must match the string the registration was
                // made from, or the hash will not verify. Optional parts are appended only when
                // they are set.
                ah += ListenAddress;
                if (Hostname != "")
                    ah += "<<*TCP*>>" + Hostname;
                if (ExpiryDate != "")
                    ah += "<MYDNSAPT>" + ExpiryDate;

                CryptoService l = new CryptoService();
                string rs = "", verifyText = "", salt = "";
                salt = Directory;
                verifyText = StringDecoder.Decode("", 189699445);
                // ComputeHash writes its result into rs. A false return stops the check before
                // VerifyData is called.
                if (!l.ComputeHash(ah, ref rs))
                    return false;
                bool outcome = l.VerifyData(verifyText, rs, salt);
                return outcome;
            }
            catch (Exception ex)
            {
                logger.WriteExceptionLog("", "Unable to obtain hash." + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Does nothing for a null packet or one shorter than the 12-byte header. The endpoint is
        /// optional and only adds the sender to the text.
        /// </summary>
        public void DumpPacket(byte[] packet, System.Net.IPEndPoint endpoint)
        {
            if (packet == null || !HasBytes(packet, 0, 12))
                return;
            // Each header field is two big-endian bytes. For example, bytes 0x12 and 0x34 give
            // 0x12 * 256 + 0x34 = 4660.
            int queryId = ((packet[0] & 0xff) << 8) + packet[1];
            int flags = ((packet[2] & 0xff) << 8) + packet[3];
            int questioncount = ((packet[4] & 0xff) << 8) + packet[5];
            int answercount = ((packet[6] & 0xff) << 8) + packet[7];
            int nscount = ((packet[8] & 0xff) << 8) + packet[9];
            int addrcount = ((packet[10] & 0xff) << 8) + packet[11];
            int offset;
            string domain, data;

            string dump = "";
            if (endpoint != null)
            {
                dump = dump + StringDecoder.Decode("", 1187051116) + endpoint.Address
                        + StringDecoder.Decode("", 787778020) + endpoint.Port.ToString()
                        + StringDecoder.Decode("", 1362867242);
            }
            dump = dump
                    + StringDecoder.Decode("", 1153034005) + queryId.ToString()
                    + StringDecoder.Decode("", 2049015172) + flags.ToString()
                    + StringDecoder.Decode("", 1073022246) + questioncount.ToString()
                    + StringDecoder.Decode("", 1224966646) + answercount.ToString()
                    + StringDecoder.Decode("", 907965620) + nscount.ToString()
                    + StringDecoder.Decode("", 1177896212) + addrcount.ToString()
                    + StringDecoder.Decode("", 1902320278);

            // Questions start right after the header. From here on, offset moves forward through
            // each name and each field.
            offset = 12;
            bool truncated = false;
            for (int question = 0; question < questioncount; question++)
            {
                domain = "";
                // ReadDnsName returns the offset just past the name it read, and the next read
                // continues from there.
                offset = ReadDnsName(packet, offset, packet.Length, out domain);
                if (!HasBytes(packet, offset, 4))
                {
                    // A question cut short sets truncated, which skips the record loop completely
                    // rather than reading records at a wrong offset.
                    truncated = true;
                    break;
                }
                int qtype = ((packet[offset++] & 0xff) << 8) | (packet[offset++] & 0xff);
                int qclass = ((packet[offset++] & 0xff) << 8) | (packet[offset++] & 0xff);
                dump = dump
                        + StringDecoder.Decode("", 399033576) + domain
                        + StringDecoder.Decode("", 1458763943) + qtype.ToString()
                        + StringDecoder.Decode("", 994895520) + qclass.ToString()
                        + StringDecoder.Decode("", 490074201);
            }

            // Answer, authority and additional records share one layout, so one loop walks all
            // three counts in order.
            for (int record = 0; !truncated && record < answercount + nscount + addrcount; record++)
            {
                string recordName = "";
                offset = ReadDnsName(packet, offset, packet.Length, out recordName);
                /// <summary>
                /// Ten fixed bytes follow the name: type, class, a four-byte TTL and the data
                /// length. The loop stops if they are not all present.
                /// </summary>
                if (!HasBytes(packet, offset, 10))
                    break;
                int rtype = ((packet[offset++] & 0xff) << 8) | (packet[offset++] & 0xff);
                int rclass = ((packet[offset++] & 0xff) << 8) | (packet[offset++] & 0xff);
                long ttl = (packet[offset++] << 24) | (packet[offset++] << 16) | (packet[offset++] << 8) | packet[offset++];
                int rdlen = ((packet[offset++] & 0xff) << 8) | (packet[offset++] & 0xff);
                if (!HasBytes(packet, offset, rdlen))
                    break;
                /// <summary>
                /// prio stays -1 for every type except MX.
                /// </summary>
                int prio = -1;
                data = "";

                /// <summary>
                /// Type 15 is MX: a two-byte preference followed by a mail host name.
                /// </summary>
                if (rtype == 15)
                {
                    if (!HasBytes(packet, offset, 2))
                        break;
                    prio = ((packet[offset++] & 0xff) << 8) | (packet[offset++] & 0xff);
                    offset = ReadDnsName(packet, offset, packet.Length, out data);
                }
                else if (rtype == 1)
                {
                    if (!HasBytes(packet, offset, 4))
                        break;
                    int n0 = (packet[offset++] & 0xff);
                    int n1 = (packet[offset++] & 0xff);
                    int n2 = (packet[offset++] & 0xff);
                    int n3 = (packet[offset++] & 0xff);
                    data = n0.ToString() + StringDecoder.Decode("", 223189350) + n1.ToString()
                        + StringDecoder.Decode("", 1172860366) + n2.ToString()
                        + StringDecoder.Decode("", 1174272638) + n3.ToString();
                }
                else if (rtype == 5 || rtype == 2 || rtype == 12)
                {
                    offset = ReadDnsName(packet, offset, packet.Length, out data);
                }
                else if (rtype == 6)
                {
                    offset = ReadDnsName(packet, offset, packet.Length, out data);
                    string mailbox = "";
                    offset = ReadDnsName(packet, offset, packet.Length, out mailbox);
                    data = data + StringDecoder.Decode("", 1774332455) + mailbox;
                    if (!HasBytes(packet, offset, 20))
                        break;
                    // The cast to uint keeps each value from 0 to 4294967295, so a first byte of
                    // 0x80 or more does not make the value negative.
                    long serial = (uint)((packet[offset++] << 24) | (packet[offset++] << 16) | (packet[offset++] << 8) | packet[offset++]);
                    long refresh = (uint)((packet[offset++] << 24) | (packet[offset++] << 16) | (packet[offset++] << 8) | packet[offset++]);
                    long retry = (uint)((packet[offset++] << 24) | (packet[offset++] << 16) | (packet[offset++] << 8) | packet[offset++]);
                    long expire = (uint)((packet[offset++] << 24) | (packet[offset++] << 16) | (packet[offset++] << 8) | packet[offset++]);
                    long minimum = (uint)((packet[offset++] << 24) | (packet[offset++] << 16) | (packet[offset++] << 8) | packet[offset++]);
                    data = data
                        + StringDecoder.Decode("", 995352719) + serial.ToString()
                        + StringDecoder.Decode("", 249083589) + refresh.ToString()
                        + StringDecoder.Decode("", 560399151) + retry.ToString()
                        + StringDecoder.Decode("", 1644842704) + expire.ToString()
                        + StringDecoder.Decode("", 732406626) + minimum.ToString();
                }
                else
                {
                    // Any other type is shown as raw ASCII of rdlen bytes. The earlier check makes
                    // sure that many bytes exist, and offset then skips past them.
                    data = System.Text.Encoding.ASCII.GetString(packet, offset, rdlen);
                    offset += rdlen;
                }

                dump = dump
                        + StringDecoder.Decode("", 562057620) + recordName
                        + StringDecoder.Decode("", 923088345) + rtype.ToString()
                        + StringDecoder.Decode("", 1523815454) + data
                        + StringDecoder.Decode("", 1878092422) + rclass.ToString()
                        + StringDecoder.Decode("", 787599025) + ttl.ToString()
                        + StringDecoder.Decode("", 1544738869) + rdlen.ToString()
                        + StringDecoder.Decode("", 1494398218) + prio.ToString()
                        + StringDecoder.Decode("", 1769472557);
            }

            // The same text goes to both logs, and the daily copy has one extra decoded suffix.
            logger.WriteExceptionLog("", dump);
            logger.WriteDailyLog(dump + StringDecoder.Decode("", 1937291916));
        }
    }
}
