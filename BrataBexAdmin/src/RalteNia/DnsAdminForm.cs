/*
 * A Windows Forms settings window for a service: it writes the entered values to configStore,
 * starts or stops the service named by serviceName, prints the bytes of a socket reply with
 * ZoneTransferState, and shows either file or server fields depending on the mode. Saving,
 * toggling and the reply dump are separate event paths whose only shared state is the form's
 * controls and fields.
 */
using System;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Windows.Forms;

namespace RalteNia
{
    public partial class DnsAdminForm : Form
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment for the UI thread, for example for the
        /// common file dialog that BrowseFile opens.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.Run(new DnsAdminForm());
        }
        private void SaveSettings(object sender, EventArgs e)
        {
            try
            {
                // Keys and Values are both emptied before anything is added, so the settings saved
                // by this call are only the ones added below.
                configStore.Keys.Clear();
                configStore.Values.Clear();
                configStore.AddSetting(StringDecoder.Decode("", 1375214080), userNameBox.Text);
                configStore.AddSetting(StringDecoder.Decode("", 1955599601), passwordBox.Text);
                configStore.AddSetting(StringDecoder.Decode("", 460411668), serverBox.Text);
                configStore.AddSetting(StringDecoder.Decode("", 1359176761), databaseBox.Text);
                // Mode index 1 is stored as "MSSQL" and any other index as its number, so index 0
                // is saved as "0" and index 2 as "2".
                configStore.AddSetting(StringDecoder.Decode("", 1234589884), modeCombo.SelectedIndex == 1 ? "MSSQL" : modeCombo.SelectedIndex.ToString());
                configStore.AddSetting(StringDecoder.Decode("", 1859890050), fileNameBox.Text);
                // Each checkbox branch passes its own encoded key and value to AddSetting, so
                // which entry is written depends on whether the box is ticked.
                if (enableCheck.Checked)
                    configStore.AddSetting(StringDecoder.Decode("", 197508991), StringDecoder.Decode("", 1102002290));
                else
                    configStore.AddSetting(StringDecoder.Decode("", 1071054620), StringDecoder.Decode("", 683925334));
                configStore.AddSetting(StringDecoder.Decode("", 593128216), addressCombo.Text);
                configStore.AddSetting(StringDecoder.Decode("", 1225711401), ttlBox.Text);
                configStore.AddSetting(StringDecoder.Decode("", 1598783688), portBox.Text);
                configStore.AddSetting(StringDecoder.Decode("", 413662794), secretBox.Text);
                if (autoStartCheck.Checked)
                    configStore.AddSetting(StringDecoder.Decode("", 1218241188), StringDecoder.Decode("", 1081100494));
                else
                    configStore.AddSetting(StringDecoder.Decode("", 118827500), StringDecoder.Decode("", 896657107));
                if (dnsCheck.Checked)
                    configStore.AddSetting(StringDecoder.Decode("", 186863891), StringDecoder.Decode("", 1812660645));
                else
                    configStore.AddSetting(StringDecoder.Decode("", 1191304102), StringDecoder.Decode("", 1496023379));
                if (domainCheckBox.Checked)
                    configStore.AddSetting(StringDecoder.Decode("", 591283037), StringDecoder.Decode("", 1378149011));
                else
                    configStore.AddSetting(StringDecoder.Decode("", 1721719918), StringDecoder.Decode("", 1670054034));
                if (ipv6Check.Checked)
                    configStore.AddSetting(StringDecoder.Decode("", 996493165), StringDecoder.Decode("", 189428602));
                else
                    configStore.AddSetting(StringDecoder.Decode("", 214048654), StringDecoder.Decode("", 1860408035));
                if (logCheck.Checked)
                    configStore.AddSetting(StringDecoder.Decode("", 247879989), StringDecoder.Decode("", 1357195480));
                else
                    configStore.AddSetting(StringDecoder.Decode("", 1378862810), StringDecoder.Decode("", 304869884));
                configStore.AddSetting(StringDecoder.Decode("", 2138800685), hostBox.Text);
                // Only the host name is trimmed; every other text box is saved exactly as typed.
                configStore.AddSetting(StringDecoder.Decode("", 1720846790), hostNameBox.Text.Trim());
                configStore.SaveSettings();
                // Any exception from AddSetting or SaveSettings skips this confirmation and shows
                // its message instead.
                MessageBox.Show(StringDecoder.Decode("", 729565409));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Flips the service between running and stopped, then labels the button from the state
        /// actually reached.
        /// </summary>
        private void ToggleService(object sender, EventArgs e)
        {
            ServiceController serviceController = null;
            try
            {
                serviceController = new ServiceController(serviceName);
                TimeSpan timeout = new TimeSpan(0, 0, 30);
                // The button stays disabled while the call blocks, so it cannot be clicked again
                // during a start or stop that waits up to 30 seconds.
                serviceButton.Enabled = false;
                if (serviceController.Status != ServiceControllerStatus.Running)
                {
                    serviceController.Start();
                    // If the service does not reach Running within 30 seconds, WaitForStatus
                    // throws and the catch block handles it.
                    serviceController.WaitForStatus(ServiceControllerStatus.Running, timeout);
                }
                else
                {
                    serviceController.Stop();
                    serviceController.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                }
                // ServiceController caches Status, so Refresh is needed before reading the final
                // state; without it the label would be chosen from a stale value.
                serviceController.Refresh();
                if (serviceController.Status != ServiceControllerStatus.Running)
                    serviceButton.Text = StringDecoder.Decode("", 1521859806);
                else
                    serviceButton.Text = StringDecoder.Decode("", 2059700092);
                serviceButton.Enabled = true;
            }
            catch (Exception ex)
            {
                serviceButton.Enabled = true;
                MessageBox.Show(StringDecoder.Decode("", 729039762) + ex.Message);
            }
            finally
            {
                // The controller is null here only if its constructor threw, and its handle is
                // released whether or not the toggle succeeded.
                if (serviceController != null)
                    serviceController.Close();
            }
        }
        /// <summary>
        /// A receive callback that may run on a worker thread; it re-posts itself with the same
        /// result to the UI thread before it touches the controls.
        /// </summary>
        private void OnDataReceived(IAsyncResult result)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnDataReceived), result);
                return;
            }
            ZoneTransferState state = (ZoneTransferState)result.AsyncState;
            Socket socket = state.Socket;
            // The receive is completed on the UI thread after the hop, and the byte count sets how
            // much of state.Response is read below.
            int received = socket.EndReceive(result);
            // The reply is decoded only when more than 8 bytes arrived; shorter replies still get
            // the count line and the byte dump.
            if (received > 8)
            {
                queryResultBox.Text = queryResultBox.Text + DecodeResponse(state.Response);
            }
            queryResultBox.Text = string.Concat(new object[6]
            {
                queryResultBox.Text,
                StringDecoder.Decode("", 965029348),
                received,
                StringDecoder.Decode("", 1374022120),
                state.Response.Length,
                StringDecoder.Decode("", 1893987397)
            });
            queryResultBox.Text = queryResultBox.Text + StringDecoder.Decode("", 1902611242);
            // Every received byte is printed as its decimal value, and also as a character if it
            // is a digit, a lowercase letter, '.' or '-'; for example 97 shows "a", while 65, an
            // uppercase 'A', shows no character.
            for (int index = 0; index < received; index++)
            {
                // A marker goes in before byte 12, which in a DNS message is the first byte after
                // the fixed 12-byte header.
                if (index == 12)
                    queryResultBox.Text = queryResultBox.Text + StringDecoder.Decode("", 1880817205);
                string text = "";
                int value = state.Response[index];
                if ((value >= 48 && value <= 57) || (value >= 97 && value <= 122) || value == 46 || value == 45)
                    text = Convert.ToChar(value).ToString();
                else
                    text = "";
                queryResultBox.Text = string.Concat(new string[5]
                {
                    queryResultBox.Text,
                    value.ToString(),
                    StringDecoder.Decode("", 1005731006),
                    text,
                    StringDecoder.Decode("", 773125278)
                });
            }
            queryResultBox.Text = queryResultBox.Text + StringDecoder.Decode("", 1281181085);
        }
        private void BrowseFile(object sender, EventArgs e)
        {
            // The dialog opens at the current path, so a cancelled dialog normally leaves the box
            // unchanged, since its result is not checked.
            fileDialog.FileName = fileNameBox.Text;
            fileDialog.ShowDialog();
            fileNameBox.Text = fileDialog.FileName;
        }
        private void OnModeChanged(object sender, EventArgs e)
        {
            UpdateVisibility();
        }
        /// <summary>
        /// Index 0 shows the file name and browse controls; any other index shows the server,
        /// database, user and password controls, which matches index 1 being saved as "MSSQL".
        /// </summary>
        private void UpdateVisibility()
        {
            if (modeCombo.SelectedIndex == 0)
            {
                databaseLabel.Visible = false;
                userIdLabel.Visible = false;
                passwordLabel.Visible = false;
                serverLabel.Visible = false;
                passwordBox.Visible = false;
                userNameBox.Visible = false;
                serverBox.Visible = false;
                databaseBox.Visible = false;
                fileLabel.Visible = true;
                fileNameBox.Visible = true;
                browseButton.Visible = true;
            }
            else
            {
                databaseLabel.Visible = true;
                userIdLabel.Visible = true;
                passwordLabel.Visible = true;
                serverLabel.Visible = true;
                passwordBox.Visible = true;
                userNameBox.Visible = true;
                serverBox.Visible = true;
                databaseBox.Visible = true;
                fileLabel.Visible = false;
                fileNameBox.Visible = false;
                browseButton.Visible = false;
            }
        }
    }
}
