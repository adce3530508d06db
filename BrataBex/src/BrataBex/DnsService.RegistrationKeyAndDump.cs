using System;
using System.Net;
using System.Text;
using System.ServiceProcess;

namespace BrataBex
{
    public partial class DnsService : ServiceBase
    {
        private bool ResolveRecord()
        {
            string ah = null;
            try
            {
                if (ExpiryDate != "")
                {
                    if (DateTime.Today > Convert.ToDateTime(ExpiryDate))
                    {
                        logger.WriteExceptionLog("Registration Key Has Expired.");
                        throw (new Exception("Registration key expired."));
                    }
                }

                ah = "";
                if (DomainName == StringDecoder.Decode("", 2108002346))
                {
                    ah = logger.ComputeMachineHash();
                    logger.WriteDebugLog("The END of your dynamic dns generation program. " + ah + " should have been displayed.  This service requires your registration in order to properly run.");
                }
                else if (TimeoutText != "")
                {
                    ah = TimeoutText;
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

                if (ah == "")
                {
                    logger.WriteExceptionLog("", StringDecoder.Decode("", 2004565507));
                    return false;
                }

                ah += ListenAddress;
                if (Hostname != "")
                    ah += "<<*TCP*>>" + Hostname;
                if (ExpiryDate != "")
                    ah += "<MYDNSAPT>" + ExpiryDate;

                CryptoService l = new CryptoService();
                string rs = "", verifyText = "", salt = "";
                salt = Directory;
                verifyText = StringDecoder.Decode("", 189699445);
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

        public void ProcessQuery(byte[] ab, System.Net.IPEndPoint endpoint)
        {
            if (ab == null || !HasBytes(ab, 0, 12))
                return;
            int queryId = ((ab[0] & 0xff) << 8) + ab[1];
            int idnum = ((ab[2] & 0xff) << 8) + ab[3];
            int questioncount = ((ab[4] & 0xff) << 8) + ab[5];
            int answercount = ((ab[6] & 0xff) << 8) + ab[7];
            int nscount = ((ab[8] & 0xff) << 8) + ab[9];
            int addrcount = ((ab[10] & 0xff) << 8) + ab[11];
            int checkpoint;
            string domain, otext;

            string totalResponse = "";
            if (endpoint != null)
            {
                totalResponse = totalResponse + StringDecoder.Decode("", 1187051116) + endpoint.Address
                        + StringDecoder.Decode("", 787778020) + endpoint.Port.ToString()
                        + StringDecoder.Decode("", 1362867242);
            }
            totalResponse = totalResponse
                    + StringDecoder.Decode("", 1153034005) + queryId.ToString()
                    + StringDecoder.Decode("", 2049015172) + idnum.ToString()
                    + StringDecoder.Decode("", 1073022246) + questioncount.ToString()
                    + StringDecoder.Decode("", 1224966646) + answercount.ToString()
                    + StringDecoder.Decode("", 907965620) + nscount.ToString()
                    + StringDecoder.Decode("", 1177896212) + addrcount.ToString()
                    + StringDecoder.Decode("", 1902320278);

            checkpoint = 12;
            bool truncated = false;
            for (int quest = 0; quest < questioncount; quest++)
            {
                domain = "";
                checkpoint = ReadDnsName(ab, checkpoint, ab.Length, out domain);
                if (!HasBytes(ab, checkpoint, 4))
                {
                    truncated = true;
                    break;
                }
                int qtype = ((ab[checkpoint++] & 0xff) << 8) | (ab[checkpoint++] & 0xff);
                int qclass = ((ab[checkpoint++] & 0xff) << 8) | (ab[checkpoint++] & 0xff);
                totalResponse = totalResponse
                        + StringDecoder.Decode("", 399033576) + domain
                        + StringDecoder.Decode("", 1458763943) + qtype.ToString()
                        + StringDecoder.Decode("", 994895520) + qclass.ToString()
                        + StringDecoder.Decode("", 490074201);
            }

            for (int record = 0; !truncated && record < answercount + nscount + addrcount; record++)
            {
                string recordName = "";
                checkpoint = ReadDnsName(ab, checkpoint, ab.Length, out recordName);
                if (!HasBytes(ab, checkpoint, 10))
                    break;
                int rtype = ((ab[checkpoint++] & 0xff) << 8) | (ab[checkpoint++] & 0xff);
                int rclass = ((ab[checkpoint++] & 0xff) << 8) | (ab[checkpoint++] & 0xff);
                long ttl = (ab[checkpoint++] << 24) | (ab[checkpoint++] << 16) | (ab[checkpoint++] << 8) | ab[checkpoint++];
                int rdlen = ((ab[checkpoint++] & 0xff) << 8) | (ab[checkpoint++] & 0xff);
                if (!HasBytes(ab, checkpoint, rdlen))
                    break;
                int prio = -1;
                otext = "";

                if (rtype == 15)
                {
                    if (!HasBytes(ab, checkpoint, 2))
                        break;
                    prio = ((ab[checkpoint++] & 0xff) << 8) | (ab[checkpoint++] & 0xff);
                    checkpoint = ReadDnsName(ab, checkpoint, ab.Length, out otext);
                }
                else if (rtype == 1)
                {
                    if (!HasBytes(ab, checkpoint, 4))
                        break;
                    int n0 = (ab[checkpoint++] & 0xff);
                    int n1 = (ab[checkpoint++] & 0xff);
                    int n2 = (ab[checkpoint++] & 0xff);
                    int n3 = (ab[checkpoint++] & 0xff);
                    otext = n0.ToString() + StringDecoder.Decode("", 223189350) + n1.ToString()
                        + StringDecoder.Decode("", 1172860366) + n2.ToString()
                        + StringDecoder.Decode("", 1174272638) + n3.ToString();
                }
                else if (rtype == 5 || rtype == 2 || rtype == 12)
                {
                    checkpoint = ReadDnsName(ab, checkpoint, ab.Length, out otext);
                }
                else if (rtype == 6)
                {
                    checkpoint = ReadDnsName(ab, checkpoint, ab.Length, out otext);
                    string mailbox = "";
                    checkpoint = ReadDnsName(ab, checkpoint, ab.Length, out mailbox);
                    otext = otext + StringDecoder.Decode("", 1774332455) + mailbox;
                    if (!HasBytes(ab, checkpoint, 20))
                        break;
                    long serial = (uint)((ab[checkpoint++] << 24) | (ab[checkpoint++] << 16) | (ab[checkpoint++] << 8) | ab[checkpoint++]);
                    long refresh = (uint)((ab[checkpoint++] << 24) | (ab[checkpoint++] << 16) | (ab[checkpoint++] << 8) | ab[checkpoint++]);
                    long retry = (uint)((ab[checkpoint++] << 24) | (ab[checkpoint++] << 16) | (ab[checkpoint++] << 8) | ab[checkpoint++]);
                    long expire = (uint)((ab[checkpoint++] << 24) | (ab[checkpoint++] << 16) | (ab[checkpoint++] << 8) | ab[checkpoint++]);
                    long minimum = (uint)((ab[checkpoint++] << 24) | (ab[checkpoint++] << 16) | (ab[checkpoint++] << 8) | ab[checkpoint++]);
                    otext = otext
                        + StringDecoder.Decode("", 995352719) + serial.ToString()
                        + StringDecoder.Decode("", 249083589) + refresh.ToString()
                        + StringDecoder.Decode("", 560399151) + retry.ToString()
                        + StringDecoder.Decode("", 1644842704) + expire.ToString()
                        + StringDecoder.Decode("", 732406626) + minimum.ToString();
                }
                else
                {
                    otext = System.Text.Encoding.ASCII.GetString(ab, checkpoint, rdlen);
                    checkpoint += rdlen;
                }

                totalResponse = totalResponse
                        + StringDecoder.Decode("", 562057620) + recordName
                        + StringDecoder.Decode("", 923088345) + rtype.ToString()
                        + StringDecoder.Decode("", 1523815454) + otext
                        + StringDecoder.Decode("", 1878092422) + rclass.ToString()
                        + StringDecoder.Decode("", 787599025) + ttl.ToString()
                        + StringDecoder.Decode("", 1544738869) + rdlen.ToString()
                        + StringDecoder.Decode("", 1494398218) + prio.ToString()
                        + StringDecoder.Decode("", 1769472557);
            }

            logger.WriteExceptionLog("", totalResponse);
            logger.WriteDailyLog(totalResponse + StringDecoder.Decode("", 1937291916));
        }
    }
}
