namespace RalteNia
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	public partial class DnsAdminForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button exportButton;
		private System.Windows.Forms.Button queryButton;
		private System.Windows.Forms.Button registerButton;

		/// <summary>
		/// Creates every control and wires every handler in code. Positions are fixed pixel values
		/// around a 140-pixel input column, so the form is FixedSingle with no maximize box:
		/// resizing would reflow nothing.
		/// </summary>
		private void BuildLayout()
		{
			this.tabControl = new System.Windows.Forms.TabControl();
			this.generalTab = new System.Windows.Forms.TabPage();
			this.convertTab = new System.Windows.Forms.TabPage();
			this.exportTab = new System.Windows.Forms.TabPage();
			this.queryTab = new System.Windows.Forms.TabPage();
			this.advancedTab = new System.Windows.Forms.TabPage();
			this.registrationTab = new System.Windows.Forms.TabPage();
			this.aboutTab = new System.Windows.Forms.TabPage();
			this.fileDialog = new System.Windows.Forms.OpenFileDialog();
			// SuspendLayout holds off layout passes while the controls are added.
			// ResumeLayout(false) at the end releases it without forcing an immediate pass.
			this.SuspendLayout();

			// generalTab: listen address and the database
			this.ipLabel = NewLabel(this.generalTab, "Listen address", 16);
			this.addressCombo = new System.Windows.Forms.ComboBox();
			this.addressCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			Place(this.generalTab, this.addressCombo, 16, 200);
			this.modeLabel = NewLabel(this.generalTab, "Database", 48);
			this.modeCombo = new System.Windows.Forms.ComboBox();
			this.modeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// Item order fixes SelectedIndex: 0 is the Access file, 1 is SQL Server.
			this.modeCombo.Items.AddRange(new object[] { "Local file (Access)", "SQL Server" });
			Place(this.generalTab, this.modeCombo, 48, 200);
			this.fileLabel = NewLabel(this.generalTab, "Access data file", 80);
			this.fileNameBox = new System.Windows.Forms.TextBox();
			Place(this.generalTab, this.fileNameBox, 80, 280);
			this.browseButton = new System.Windows.Forms.Button();
			this.browseButton.Text = "Browse...";
			// 430 = 140 column + 280 box width + 10 gap. y 79 sits one pixel above the row, so the
			// 23-high button centres on the 21-high box.
			this.browseButton.Location = new System.Drawing.Point(430, 79);
			this.generalTab.Controls.Add(this.browseButton);
			// Server shares row 80 with the Access file row, so these two rows occupy the same
			// place on the tab.
			this.serverLabel = NewLabel(this.generalTab, "Server", 80);
			this.serverBox = new System.Windows.Forms.TextBox();
			Place(this.generalTab, this.serverBox, 80, 200);
			this.databaseLabel = NewLabel(this.generalTab, "Database name", 112);
			this.databaseBox = new System.Windows.Forms.TextBox();
			Place(this.generalTab, this.databaseBox, 112, 200);
			this.userIdLabel = NewLabel(this.generalTab, "User ID", 144);
			this.userNameBox = new System.Windows.Forms.TextBox();
			Place(this.generalTab, this.userNameBox, 144, 200);
			this.passwordLabel = NewLabel(this.generalTab, "Password", 176);
			this.passwordBox = new System.Windows.Forms.TextBox();
			// Masks only what is displayed; Text still holds the typed characters.
			this.passwordBox.PasswordChar = '*';
			Place(this.generalTab, this.passwordBox, 176, 200);
			// Filter entries come in display|pattern pairs, and the first pair, *.mdb, is selected
			// by default.
			this.fileDialog.Filter = "Access data file (*.mdb)|*.mdb|All files (*.*)|*.*";

			// convertTab: BIND zone files to MyDNS
			this.zoneLabel = NewLabel(this.convertTab, "Zone file folder", 16);
			this.SourceFolderBox = new System.Windows.Forms.TextBox();
			Place(this.convertTab, this.SourceFolderBox, 16, 380);
			this.outputFolderLabel = NewLabel(this.convertTab, "Output folder", 48);
			this.OutputFolderBox = new System.Windows.Forms.TextBox();
			Place(this.convertTab, this.OutputFolderBox, 48, 380);
			this.convertButton = new System.Windows.Forms.Button();
			this.convertButton.Text = "Convert";
			this.convertButton.Location = new System.Drawing.Point(140, 80);
			this.convertTab.Controls.Add(this.convertButton);

			// exportTab: export of the database as BIND files
			this.exportFolderLabel = NewLabel(this.exportTab, "Export folder", 16);
			this.exportFolderBox = new System.Windows.Forms.TextBox();
			Place(this.exportTab, this.exportFolderBox, 16, 380);
			this.exportButton = new System.Windows.Forms.Button();
			this.exportButton.Text = "Export";
			this.exportButton.Location = new System.Drawing.Point(140, 48);
			this.exportTab.Controls.Add(this.exportButton);

			// queryTab: test query
			this.queryNameLabel = NewLabel(this.queryTab, "Name", 16);
			this.queryNameBox = new System.Windows.Forms.TextBox();
			Place(this.queryTab, this.queryNameBox, 16, 200);
			this.typeLabel = NewLabel(this.queryTab, "Type", 48);
			this.recordTypeBox = new System.Windows.Forms.ComboBox();
			this.recordTypeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			// Every item must be a name ParseRecordType recognises, since any other text falls
			// back to type 1 (A).
			this.recordTypeBox.Items.AddRange(new object[] { "A", "NS", "CNAME", "SOA", "PTR", "MX", "TXT", "AAAA", "AXFR" });
			Place(this.queryTab, this.recordTypeBox, 48, 100);
			this.serverAddressLabel = NewLabel(this.queryTab, "Server address", 80);
			this.localAddressCombo = new System.Windows.Forms.ComboBox();
			Place(this.queryTab, this.localAddressCombo, 80, 200);
			this.queryButton = new System.Windows.Forms.Button();
			this.queryButton.Text = "Send";
			// 350 = 140 + 200 box width + 10 gap, with the same one-pixel lift as the Browse
			// button.
			this.queryButton.Location = new System.Drawing.Point(350, 79);
			this.queryTab.Controls.Add(this.queryButton);
			this.queryResultBox = new System.Windows.Forms.TextBox();
			this.queryResultBox.Multiline = true;
			this.queryResultBox.ReadOnly = true;
			this.queryResultBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.queryResultBox.Location = new System.Drawing.Point(16, 112);
			// Spans x 16 to 536 and y 112 to 302, inside the 568 by 350 tab control.
			this.queryResultBox.Size = new System.Drawing.Size(520, 190);
			this.queryTab.Controls.Add(this.queryResultBox);

			// advancedTab: the other settings
			this.ttlLabel = NewLabel(this.advancedTab, "Default TTL", 16);
			this.ttlBox = new System.Windows.Forms.TextBox();
			Place(this.advancedTab, this.ttlBox, 16, 100);
			this.portNumberLabel = NewLabel(this.advancedTab, "Port", 48);
			this.portBox = new System.Windows.Forms.TextBox();
			Place(this.advancedTab, this.portBox, 48, 100);
			this.secretLabel = NewLabel(this.advancedTab, "Secret key", 80);
			this.secretBox = new System.Windows.Forms.TextBox();
			Place(this.advancedTab, this.secretBox, 80, 200);
			this.hostLabel = NewLabel(this.advancedTab, "Host name", 112);
			this.hostBox = new System.Windows.Forms.TextBox();
			Place(this.advancedTab, this.hostBox, 112, 200);
			// Check boxes are 170 wide in columns at x 16, 200 and 380, leaving gaps of 14 and 10
			// pixels. Rows at y 150 and 180 sit below the four text rows.
			this.enableCheck = NewCheck(this.advancedTab, "Enabled", 16, 150);
			this.autoStartCheck = NewCheck(this.advancedTab, "Start automatically", 200, 150);
			this.dnsCheck = NewCheck(this.advancedTab, "DNS check", 380, 150);
			this.domainCheckBox = NewCheck(this.advancedTab, "Domain check", 16, 180);
			this.ipv6Check = NewCheck(this.advancedTab, "IPv6", 200, 180);
			this.logCheck = NewCheck(this.advancedTab, "Write logs", 380, 180);

			// registrationTab: online registration
			this.keyLabel = NewLabel(this.registrationTab, "Registration ID", 16);
			this.hostNameBox = new System.Windows.Forms.TextBox();
			Place(this.registrationTab, this.hostNameBox, 16, 200);
			this.registerButton = new System.Windows.Forms.Button();
			this.registerButton.Text = "Register";
			this.registerButton.Location = new System.Drawing.Point(140, 48);
			this.registrationTab.Controls.Add(this.registerButton);
			this.helpLink = new System.Windows.Forms.LinkLabel();
			this.helpLink.Text = "Help";
			this.helpLink.Location = new System.Drawing.Point(16, 88);
			this.helpLink.AutoSize = true;
			this.registrationTab.Controls.Add(this.helpLink);

			// aboutTab
			this.versionLabel = NewLabel(this.aboutTab, "EvriBex DNS Admin 4.3", 16);
			this.versionLabel.AutoSize = true;
			this.homePageLink = new System.Windows.Forms.LinkLabel();
			this.homePageLink.Text = "http://evribex-w.sourceforge.net/";
			this.homePageLink.Location = new System.Drawing.Point(16, 48);
			this.homePageLink.AutoSize = true;
			this.aboutTab.Controls.Add(this.homePageLink);
			this.indexButton = new System.Windows.Forms.Button();
			this.indexButton.Text = "Index";
			this.indexButton.Location = new System.Drawing.Point(16, 88);
			this.aboutTab.Controls.Add(this.indexButton);
			this.dateDiffButton = new System.Windows.Forms.Button();
			this.dateDiffButton.Text = "Date diff";
			this.dateDiffButton.Location = new System.Drawing.Point(100, 88);
			this.aboutTab.Controls.Add(this.dateDiffButton);

			// tabControl, the save and service buttons
			this.generalTab.Text = "Settings";
			this.convertTab.Text = "Convert";
			this.exportTab.Text = "Export";
			this.queryTab.Text = "Test query";
			this.advancedTab.Text = "Advanced";
			this.registrationTab.Text = "Registration";
			this.aboutTab.Text = "About";
			// Tab pages appear in this array's order, which also fixes the SelectedIndex seen by
			// OnTabChanged.
			this.tabControl.Controls.AddRange(new System.Windows.Forms.Control[] { this.generalTab, this.convertTab, this.exportTab, this.queryTab, this.advancedTab, this.registrationTab, this.aboutTab });
			this.tabControl.Location = new System.Drawing.Point(8, 8);
			this.tabControl.Size = new System.Drawing.Size(568, 350);
			this.saveButton = new System.Windows.Forms.Button();
			this.saveButton.Text = "Save";
			// Buttons sit at y 368, 10 pixels below the tab control's bottom edge (8 + 350 = 358).
			this.saveButton.Location = new System.Drawing.Point(384, 368);
			this.serviceButton = new System.Windows.Forms.Button();
			this.serviceButton.Text = "Service";
			this.serviceButton.Location = new System.Drawing.Point(470, 368);
			// 470 + 106 = 576 lines the Service button up with the tab control's right edge (8 +
			// 568). Save, at the default width of 75, ends at 459.
			this.serviceButton.Size = new System.Drawing.Size(106, 23);
			// 584 wide leaves 8 pixels on either side of the 568-wide tab control. 400 high leaves
			// 9 pixels below the 23-high buttons (368 + 23 = 391).
			this.ClientSize = new System.Drawing.Size(584, 400);
			this.Controls.AddRange(new System.Windows.Forms.Control[] { this.tabControl, this.saveButton, this.serviceButton });
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Text = "EvriBex DNS Admin";

			// handlers
			this.saveButton.Click += new System.EventHandler(this.SaveSettings);
			this.serviceButton.Click += new System.EventHandler(this.ToggleService);
			this.convertButton.Click += new System.EventHandler(this.ConvertButtonClick);
			this.browseButton.Click += new System.EventHandler(this.BrowseFile);
			this.exportButton.Click += new System.EventHandler(this.ExportRecords);
			this.queryButton.Click += new System.EventHandler(this.SendQueryClick);
			this.registerButton.Click += new System.EventHandler(this.OnRegisterClick);
			this.helpLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnHelpLinkClicked);
			this.homePageLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnAboutLinkClicked);
			this.modeCombo.SelectedIndexChanged += new System.EventHandler(this.OnModeChanged);
			this.recordTypeBox.SelectedIndexChanged += new System.EventHandler(this.OnRecordTypeChanged);
			this.indexButton.Click += new System.EventHandler(this.ShowIndexOf);
			this.dateDiffButton.Click += new System.EventHandler(this.ShowDateDiff);
			this.tabControl.SelectedIndexChanged += new System.EventHandler(this.OnTabChanged);
			this.Load += new System.EventHandler(this.OnFormLoad);
			// Both Load handlers run, in subscription order: OnFormLoad before HandleLoad.
			this.Load += new System.EventHandler(this.HandleLoad);
			// Closing is a CancelEventHandler event. OnFormClosing takes EventArgs, which the
			// delegate accepts because CancelEventArgs derives from EventArgs.
			this.Closing += new System.ComponentModel.CancelEventHandler(this.OnFormClosing);
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.Label NewLabel(System.Windows.Forms.Control parent, string text, int y)
		{
			System.Windows.Forms.Label label = new System.Windows.Forms.Label();
			label.Text = text;
			// The 3-pixel drop lines the 20-high label text up with the 21-high control placed at
			// the same y.
			label.Location = new System.Drawing.Point(16, y + 3);
			label.Size = new System.Drawing.Size(120, 20);
			parent.Controls.Add(label);
			return label;
		}

		private void Place(System.Windows.Forms.Control parent, System.Windows.Forms.Control control, int y, int width)
		{
			// x 140 = 16 label left + 120 label width + 4 gap, so every input lines up in one
			// column.
			control.Location = new System.Drawing.Point(140, y);
			control.Size = new System.Drawing.Size(width, 21);
			parent.Controls.Add(control);
		}

		private System.Windows.Forms.CheckBox NewCheck(System.Windows.Forms.Control parent, string text, int x, int y)
		{
			System.Windows.Forms.CheckBox check = new System.Windows.Forms.CheckBox();
			check.Text = text;
			check.Location = new System.Drawing.Point(x, y);
			check.Size = new System.Drawing.Size(170, 24);
			parent.Controls.Add(check);
			return check;
		}
	}
}
