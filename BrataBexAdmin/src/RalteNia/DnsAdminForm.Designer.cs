namespace RalteNia
{
	using System;
	using System.Collections;
	using System.Net;
	using System.Windows.Forms;
	using System.ServiceProcess;

	public partial class DnsAdminForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox mainGroup;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.Button serviceButton;
		private System.Windows.Forms.Button saveButton;
		private System.Windows.Forms.TextBox hostBox;
		private System.Windows.Forms.ComboBox addressCombo;
		private System.Windows.Forms.TextBox serverBox;
		private System.Windows.Forms.TextBox databaseBox;
		private System.Windows.Forms.TextBox userNameBox;
		private System.Windows.Forms.TextBox passwordBox;
		private System.Windows.Forms.ComboBox modeCombo;
		private System.Windows.Forms.TextBox fileNameBox;
		private System.Windows.Forms.OpenFileDialog fileDialog;
		private System.Windows.Forms.Button browseButton;
		private System.Windows.Forms.TextBox pathBox;
		private System.Windows.Forms.Label fileLabel;
		private System.Windows.Forms.Label serverLabel;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.Button convertButton;
		private System.Windows.Forms.TextBox SourceFolderBox;
		private System.Windows.Forms.TextBox OutputFolderBox;
		private System.Windows.Forms.GroupBox optionsGroup;
		private System.Windows.Forms.GroupBox advancedGroup;
		private System.Windows.Forms.TextBox exportFolderBox;
		private System.Windows.Forms.Button indexButton;
		private System.Windows.Forms.Button dateDiffButton;
		private System.Windows.Forms.TextBox queryNameBox;
		private System.Windows.Forms.ComboBox recordTypeBox;
		private System.Windows.Forms.TextBox queryResultBox;
		private System.Windows.Forms.LinkLabel helpLink;
		private System.Windows.Forms.GroupBox networkGroup;
		private System.Windows.Forms.Panel contentPanel;
		private System.Windows.Forms.ComboBox localAddressCombo;
		private System.Windows.Forms.TextBox secretBox;
		private System.Windows.Forms.CheckBox enableCheck;
		private System.Windows.Forms.TextBox ttlBox;
		private System.Windows.Forms.TextBox portBox;
		private System.Windows.Forms.Label intervalLabel;
		private System.Windows.Forms.Label nameLabel;
		private System.Windows.Forms.Label modeLabel;
		private System.Windows.Forms.Label secretLabel;
		private System.Windows.Forms.Label userLabel;
		private System.Windows.Forms.Label passwordLabel2;
		private System.Windows.Forms.Label timeoutLabel;
		private System.Windows.Forms.Label zoneLabel;
		private System.Windows.Forms.Label recordLabel;
		private System.Windows.Forms.Label exportFolderLabel;
		private System.Windows.Forms.Label outputFolderLabel;
		private System.Windows.Forms.Label typeLabel;
		private System.Windows.Forms.Label ttlLabel;
		private System.Windows.Forms.Label keyLabel;
		private System.Windows.Forms.Label enableLabel;
		private System.Windows.Forms.Label statusLabel;
		private System.Windows.Forms.Label tabLabel;
		private System.Windows.Forms.Label serviceLabel;
		private System.Windows.Forms.Label queryNameLabel;
		private System.Windows.Forms.Label serverAddressLabel;
		private System.Windows.Forms.Label hostLabel;
		private System.Windows.Forms.Label ipLabel;
		private System.Windows.Forms.Label portNumberLabel;
		private System.Windows.Forms.Label versionLabel;
		private System.Windows.Forms.Label userIdLabel;
		private System.Windows.Forms.Label databaseLabel;
		private System.Windows.Forms.LinkLabel homePageLink;
		private System.Windows.Forms.TabPage generalTab;
		private System.Windows.Forms.TabPage convertTab;
		private System.Windows.Forms.TabPage exportTab;
		private System.Windows.Forms.TabPage queryTab;
		private System.Windows.Forms.TabPage aboutTab;
		private System.Windows.Forms.TabPage advancedTab;
		private System.Windows.Forms.TabPage registrationTab;
		private System.Windows.Forms.CheckBox autoStartCheck;
		private System.Windows.Forms.GroupBox authGroup;
		private System.Windows.Forms.GroupBox sslGroup;
		private System.Windows.Forms.GroupBox proxyGroup;
		private System.Windows.Forms.GroupBox cacheGroup;
		private System.Windows.Forms.GroupBox loggingGroup;
		private System.Windows.Forms.Label cacheLabel;
		private System.Windows.Forms.TextBox hostNameBox;
		private System.Windows.Forms.Button closeButton;
		private System.Windows.Forms.CheckBox domainCheckBox;
		private System.Windows.Forms.CheckBox dnsCheck;
		private System.Windows.Forms.CheckBox ipv6Check;
		private System.Windows.Forms.CheckBox logCheck;
		private System.ComponentModel.Container components = null;
		private DataAccess configStore = new DataAccess();
		public string selectedAddress = StringDecoder.Decode("",1874418032);
		public string userIdSetting = StringDecoder.Decode("",1322641763);
		public string passwordText = StringDecoder.Decode("",290512222);
		public string serverSetting = StringDecoder.Decode("",1344745904);
		public string databaseNameSetting = StringDecoder.Decode("",866149114);
		public string domain = "";
		public string ipAddress = "";
		public string lookupName = "";
		public string alias = "";
		public string description = "";
		public string logPath = "";
		public string user = StringDecoder.Decode("",1220952229);
		public string autoStartSetting = StringDecoder.Decode("",1648071121);
		public string dnsCheckSetting = StringDecoder.Decode("",764036546);
		public string domainCheckSetting = StringDecoder.Decode("",341832474);
		public string ipv6Setting = StringDecoder.Decode("",1416185734);
		public string writeLogsSetting = StringDecoder.Decode("",236501871);
		public string timeout = StringDecoder.Decode("",1640386157);
		public string retryCount = StringDecoder.Decode("",1603709807);
		public string hostSetting = StringDecoder.Decode("",321449110);
		public string ttlSetting = StringDecoder.Decode("",851809461);
		public string portSetting = StringDecoder.Decode("",820709520);
		public string enabledSetting = StringDecoder.Decode("",877729950);
		public string secretKey = StringDecoder.Decode("",1093503854);
		public string databaseKindSetting = StringDecoder.Decode("",1346417629);
		public string ZoneName = "";
		public string dataFileSetting = StringDecoder.Decode("",1409806639);
		public System.Collections.ArrayList addressList = new System.Collections.ArrayList();
		public System.Collections.ArrayList recordList = new System.Collections.ArrayList();

		public string serviceName = StringDecoder.Decode("",94311226);

		public DnsAdminForm()
		{
			BuildLayout();

			LoadLocalAddresses();

			configStore.LoadSettings();
			selectedAddress = configStore.LookupSetting(StringDecoder.Decode("",558694837));
			userIdSetting = configStore.LookupSetting(StringDecoder.Decode("",379130386));
			passwordText = configStore.LookupSetting(StringDecoder.Decode("",1342557259));
			serverSetting = configStore.LookupSetting(StringDecoder.Decode("",1198325412));
			databaseNameSetting = configStore.LookupSetting(StringDecoder.Decode("",1124652926));
			ipAddress = configStore.LookupSetting(StringDecoder.Decode("",102674004));
			domain = configStore.LookupSetting(StringDecoder.Decode("",2138698919));
			lookupName = configStore.LookupSetting(StringDecoder.Decode("",703654660));
			alias = configStore.LookupSetting(StringDecoder.Decode("",269299936));
			description = configStore.LookupSetting(StringDecoder.Decode("",1606811193));
			logPath = configStore.LookupSetting(StringDecoder.Decode("",280841806));
			user = configStore.LookupSetting(StringDecoder.Decode("",1874286527));
			autoStartSetting = configStore.LookupSetting(StringDecoder.Decode("",1354108234));
			dnsCheckSetting = configStore.LookupSetting(StringDecoder.Decode("",300945417));
			domainCheckSetting = configStore.LookupSetting(StringDecoder.Decode("",34243700));
			ipv6Setting = configStore.LookupSetting(StringDecoder.Decode("",1440999085));
			writeLogsSetting = configStore.LookupSetting(StringDecoder.Decode("",795526280));
			timeout = configStore.LookupSetting(StringDecoder.Decode("",1142102113));
			retryCount = configStore.LookupSetting(StringDecoder.Decode("",1011059046));
			hostSetting = configStore.LookupSetting(StringDecoder.Decode("",1869933092));
			ZoneName = configStore.LookupSetting(StringDecoder.Decode("",179892874));
			databaseKindSetting = configStore.LookupSetting(StringDecoder.Decode("",265229735));
			if(databaseKindSetting=="")databaseKindSetting = StringDecoder.Decode("",242271318);
			dataFileSetting = configStore.LookupSetting(StringDecoder.Decode("",1432214357));
			if(dataFileSetting=="")dataFileSetting = StringDecoder.Decode("",1171006467);
			enabledSetting = configStore.LookupSetting(StringDecoder.Decode("",1778206521));
			ttlSetting = configStore.LookupSetting(StringDecoder.Decode("",1345004635));
			portSetting = configStore.LookupSetting(StringDecoder.Decode("",962045634));
			secretKey = configStore.LookupSetting(StringDecoder.Decode("",1888624401));
			if(addressCombo.Items.IndexOf(selectedAddress)>-1)
			{
				addressCombo.SelectedIndex = addressCombo.Items.IndexOf(selectedAddress);
			}
			else
			{
				addressCombo.SelectedIndex=0;
				selectedAddress = addressCombo.Items[0].ToString();
			}

			if(logPath=="")logPath = StringDecoder.Decode("",554492709);

			userNameBox.Text = userIdSetting;
			passwordBox.Text = passwordText;
			serverBox.Text = serverSetting;
			databaseBox.Text = databaseNameSetting;

			if(databaseKindSetting==StringDecoder.Decode("",1569796078))
			{
				modeCombo.SelectedIndex=1;
			}
			else
			{
				modeCombo.SelectedIndex=0;
			}

			fileNameBox.Text = dataFileSetting;

			if(enabledSetting==StringDecoder.Decode("",1566464831))
			{
				enableCheck.Checked = true;
			}
			else
			{
				enableCheck.Checked = false;
			}

			ttlBox.Text = ttlSetting;
			portBox.Text = portSetting;
			secretBox.Text = secretKey;

			hostBox.Text = hostSetting;
			hostNameBox.Text = ZoneName;
			if(autoStartSetting==StringDecoder.Decode("",336582544))
			{
				autoStartCheck.Checked = true;
			}
			else
			{
				autoStartCheck.Checked=false;
			}

			if (dnsCheckSetting == StringDecoder.Decode("",2071973697))
				{
				dnsCheck.Checked = true;
				}
			else
				{
				dnsCheck.Checked = false;
				}
			if (domainCheckSetting == StringDecoder.Decode("",1499180940))
				{
				domainCheckBox.Checked = true;
				}
			else
				{
				domainCheckBox.Checked = false;
				}
			if (ipv6Setting == StringDecoder.Decode("",217683633))
				{
				ipv6Check.Checked = true;
				}
			else
				{
				ipv6Check.Checked = false;
				}
			if (writeLogsSetting == StringDecoder.Decode("",1411402049))
				{
				logCheck.Checked = true;
				}
			else
				{
				logCheck.Checked = false;
				}
			recordTypeBox.SelectedIndex = 0;

			UpdateVisibility();
			try
			{
				using (ServiceController service = new ServiceController(serviceName))
				if(service.Status==System.ServiceProcess.ServiceControllerStatus.Running)
				{
					serviceButton.Text = StringDecoder.Decode("",281144282);
				}
				else
				{
					serviceButton.Text = StringDecoder.Decode("",559023260);
				}
			}
			catch
			{
				serviceButton.Enabled=false;
				serviceButton.Text = StringDecoder.Decode("",1607786994);
			}

			if(CheckZoneExists())return;

			string hk = System.String.Intern(StringDecoder.Decode("",359869976));
			if(System.Windows.Forms.MessageBox.Show(hk, System.String.Intern(StringDecoder.Decode("",1097963053)), System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)System.Diagnostics.Process.Start(System.String.Intern(StringDecoder.Decode("",1503650944)));
		}

		private void LoadLocalAddresses()
		{
			addressCombo.Items.Clear();
			localAddressCombo.Items.Clear();

			System.Net.IPHostEntry host = System.Net.Dns.GetHostByName(System.Net.Dns.GetHostName());

			System.Net.IPAddress[] addresses = host.AddressList;
			addressCombo.Items.Add(StringDecoder.Decode("",1382700697));

			for (int i = 0; i < addresses.Length; i++)
			{
				addressCombo.Items.Add(addresses[i].ToString());
				localAddressCombo.Items.Add(addresses[i].ToString());
			}

			if (addressCombo.Items.Count > 0)
			{
				addressCombo.SelectedIndex = 0;
			}

			if (localAddressCombo.Items.Count > 0)
			{
				localAddressCombo.SelectedIndex = 0;
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
	}
}
