/*
 * Registers this machine with a remote hub and checks that the hub's signed reply is genuine.
 * SendDnsRequest sends a query line over raw TCP and parses the tab-separated reply. It then has
 * SendCommand verify the reply's signature over the rest of the reply, and stores the raw reply
 * through configStore on success. CheckZoneExists later reads that stored reply back and runs the
 * same verification. LookupRecord and SendCommand both build on RsaCrypto by hashing the input
 * first and then signing or verifying against the fixed "COM=X" command.
 */
using System;
using System.Windows.Forms;

namespace RalteNia
{
    public partial class DnsAdminForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Always returns an empty string, so callers learn the outcome only from the message box
        /// shown and from whether configStore received a new reply.
        /// </summary>
        public string SendDnsRequest()
        {
            try
            {
                string hostName = "157.7.200.2";
                string hubPort = "53021";
                string hub_link = "";
                string iplist = "";

                // The resolved address replaces the fallback literal only when the lookup returns
                // at least one entry; a failed lookup throws and lands in the catch below.
                System.Net.IPAddress[] addresses = System.Net.Dns.GetHostByName("www.evribex.jp").AddressList;
                if (addresses.Length > 0)
                {
                    hostName = addresses[0].ToString();
                }
                // The request carries the text from hostNameBox plus the machine hash and machine
                // info from configStore, sent as a single ASCII line.
                hub_link = "http://www.evribex.jp/directip.html?MID=" + ((System.Windows.Forms.Control)this.hostNameBox).Text.Trim() + "&IPADDR=127.0.0.1";
                hub_link += "";
                hub_link += "&CONN_IPADDR=" + configStore.GetMachineHash() + "";
                hub_link += "&AUTH=" + configStore.GetMachineInfo() + "&COM=I";
                System.Net.IPEndPoint hubEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(hostName), System.Convert.ToInt32(hubPort));
                System.Net.Sockets.Socket hubSocket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                hubSocket.Connect(hubEndPoint);
                byte[] getBuf = System.Text.Encoding.ASCII.GetBytes(hub_link);
                hubSocket.Send(getBuf, getBuf.Length, System.Net.Sockets.SocketFlags.None);
                hubSocket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.SendTimeout, 10000);
                hubSocket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReceiveTimeout, 1000 * 1000);
                byte[] recvBytes = new byte[1560];
                // Only one Receive is made, so at most 1560 bytes of the reply are parsed and
                // anything sent after that first chunk is ignored.
                int bytes = hubSocket.Receive(recvBytes, recvBytes.Length, System.Net.Sockets.SocketFlags.None);
                hubSocket.Close();
                iplist = System.Text.Encoding.ASCII.GetString(recvBytes, 0, bytes);
                string status = "";
                string message = "";
                string host = "";
                string body = "";
                // Normalising CRLF to LF lets a single Split on '\n' handle replies with either
                // line ending.
                iplist = iplist.Replace("\r\n", "\n");
                string[] iparray = iplist.Split('\n');
                for (int i = 0; i < iparray.Length; i++)
                {
                    string comment = iparray[i];
                    if (comment.IndexOf("") < 0)
                    {
                        continue;
                    }
                    string com = comment.Split('\t')[0].ToString();
                    // Each line is expected as tag, tab, value; a line with no tab makes index 1
                    // throw, which the catch turns into a message box and a log entry.
                    string comment2 = comment.Split('\t')[1].ToString();
                    if (com == "TEXT") status = comment2;
                    if (com == "MATCH") message = comment2;
                    if (com == "HOST") host = comment2;
                    // Every value except END's is appended to body, so the signature in HOST is
                    // checked against the TEXT, MATCH and HOST lines and any other lines as well.
                    if (com != "END") body = body + com + "" + comment2 + "";
                }
                body = body + "";
                // A non-empty TEXT value means the hub refused the request; its MATCH text is
                // shown and nothing is verified or saved.
                if (status != "")
                {
                    System.Windows.Forms.MessageBox.Show("" + message);
                    return "";
                }

                if (!SendCommand(host, body))
                {
                    System.Windows.Forms.MessageBox.Show("サーバの認証に失敗しました");
                }
                else
                {
                    // The whole unparsed reply is saved, not body, so CheckZoneExists can rebuild
                    // the same data and verify it again later.
                    configStore.WriteText(iplist);
                    System.Windows.Forms.MessageBox.Show("MyDNSの設定が完了しました");
                }
            }
            catch (System.Exception exception)
            {
                System.Windows.Forms.MessageBox.Show(exception.Message);
                configStore.WriteLog("Hub+Error+0+");
            }
            return "";
        }

        /// <summary>
        /// Returns false when ZoneName is empty, when no reply is stored, or when the stored reply
        /// has a TEXT value; otherwise the result is the outcome of verifying it. There is no try
        /// block, so a stored line without a tab throws to the caller.
        /// </summary>
        private bool CheckZoneExists()
        {
            if (this.ZoneName == "")
            {
                return false;
            }
            string error = configStore.ReadText();
            if (error == "")
            {
                return false;
            }
            string comment = "";
            string host = "";
            string strcom = "";
            error = error.Replace("\r\n", "\n");
            string[] iparray = error.Split('\n');
            for (int pos = 0; pos < iparray.Length; pos++)
            {
                if (iparray[pos].IndexOf("") < 0)
                {
                    continue;
                }
                string curlocation = iparray[pos].Split('\t')[0].ToString();
                string retcomment = iparray[pos].Split('\t')[1].ToString();
                if (curlocation == "TEXT") comment = retcomment;
                // Here the signature comes from the line whose tag is empty, and only lines with a
                // non-empty tag go into the signed data.
                if (curlocation == "") host = retcomment;
                if (curlocation != "") strcom = strcom + curlocation + "" + retcomment + "";
            }
            strcom += "";
            if (comment != "")
            {
                return false;
            }
            return SendCommand(host, strcom);
        }

        /// <summary>
        /// Failures of ComputeHash or Sign are only logged and the method carries on, so the
        /// returned signature may be empty; an exception gives an empty string.
        /// </summary>
        private string LookupRecord(string key)
        {
            string str = "";
            string tmpcom = "";
            string signature = "";
            string result;
            try
            {
                RsaCrypto hhttp = new RsaCrypto();
                if (!hhttp.ComputeHash(key, ref str))
                {
                    configStore.WriteLog(@"サーバにアクセスできません。");
                }
                tmpcom = "COM=X";
                if (!hhttp.Sign(tmpcom, str, ref signature))
                {
                    configStore.WriteLog("Hub+RaidError3+0+");
                }
                result = signature;
            }
            catch (System.Exception exception)
            {
                configStore.WriteLog("Hub+" + exception.Message + "+0+");
                result = "";
            }
            return result;
        }

        /// <summary>
        /// The order matters: data is hashed first, then the signature is checked against "COM=X"
        /// and that hash. A hashing failure is logged, while a failed check or any exception just
        /// returns false.
        /// </summary>
        private bool SendCommand(string signature, string data)
        {
            try
            {
                RsaCrypto hhttp = new RsaCrypto();
                string httpmsg = "";
                string com = "COM=X";
                if (!hhttp.ComputeHash(data, ref httpmsg))
                {
                    this.configStore.WriteLog("Hub+ConnectError+0+");
                    return false;
                }
                if (!hhttp.VerifySignature2(com, httpmsg, signature))
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void HandleLoad(object sender, System.EventArgs e)
        {
        }

        // <Summary>
        // [LinkLabel]ManualのアドレスをWebブラウザに表示する
        // </Summary>
        private void OnHelpLinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(@"http://www.evribex.jp/hub_manual.html");
        }
    }

    /// <summary>
    /// Holds per-connection socket state, with a send buffer of BufferSize bytes created at
    /// construction.
    /// </summary>
    public class ConnectionState
    {
        // <Summary>
        // 発信バイト列・最大バッファサイズ
        // </Summary>
        public const int BufferSize = 512;
        // <Summary>
        // 発信バイト列・バッファ領域
        // </Summary>
        public byte[] buffer;
        /// <summary>
        /// Left null by the constructor, so whatever uses it must create the list first.
        /// </summary>
        public System.Collections.ArrayList pendingRequests;
        // <Summary>
        // Socket
        // </Summary>
        public System.Net.Sockets.Socket socket;
        // <Summary>
        // コンストラクタ
        // </Summary>
        public ConnectionState()
        {
            this.socket = null; // ソケット
            this.buffer = new byte[RalteNia.ConnectionState.BufferSize]; // 発信バイト列・メモリ確保
            this.socket = null;
        }
        // <Summary>
        // デストラクタ
        // </Summary>
        ~ConnectionState()
        {
            // Clearing the references here does not close the socket; the finalizer only drops the
            // fields.
            this.pendingRequests = null;
            this.socket = null;
        }
    }
}
