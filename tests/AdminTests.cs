using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using RalteNia;
using Xunit;

// The admin (001_En) through its own handlers; each test runs on a UI thread whose timer answers every message box No.
public class AdminTests : IDisposable
{
    readonly List<string> boxes = new List<string>();
    readonly string dir = Path.Combine(Path.GetTempPath(), "admin-" + Guid.NewGuid().ToString("N"));
    const string Server = "127.0.0.1,14531"; // the export test uses 14532: a pooled connection to an ended stand-in fails

    public AdminTests() { Directory.CreateDirectory(dir); }

    public void Dispose()
    {
        if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "Config/EvriBex.xml")) File.Delete(AppDomain.CurrentDomain.BaseDirectory + "Config/EvriBex.xml");
        Directory.Delete(dir, true);
    }

    void Ui(Action body)
    {
        Exception error = null;
        var thread = new Thread(() =>
        {
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    lock (boxes) boxes.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.DialogResult = DialogResult.No;
                }
            };
            timer.Start();
            try { body(); } catch (Exception e) { error = e; }
            timer.Dispose();
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
        if (error != null) throw new Exception(error.ToString());
    }

    static T Get<T>(object o, string field) { return (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o); }
    static void Click(DnsAdminForm f, string handler) { f.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(object), typeof(EventArgs) }, null).Invoke(f, new object[] { null, EventArgs.Empty }); }

    // Fills the database fields as a user does, saves through the form's button handler, and opens the form again
    static DnsAdminForm Saved(int mode, Action<DnsAdminForm> more = null, string server = Server)
    {
        using (var f = new DnsAdminForm())
        {
            Get<ComboBox>(f, "modeCombo").SelectedIndex = mode;
            Get<TextBox>(f, "fileNameBox").Text = "/tmp/evribex.mdb";
            Get<TextBox>(f, "domainBox").Text = server;
            Get<TextBox>(f, "extraBox").Text = "evribex";
            Get<TextBox>(f, "userNameBox").Text = "sa";
            Get<TextBox>(f, "passwordBox").Text = "pw";
            if (more != null) more(f);
            Click(f, "SaveSettings");
        }
        return new DnsAdminForm();
    }

    [Fact]
    public void AdminSettingsRoundTrip()
    {
        Ui(() =>
        {
            using (var f = Saved(1, g =>
            {
                Get<TextBox>(g, "ttlBox").Text = "600";
                Get<TextBox>(g, "hostNameBox2").Text = "dns1";
                Get<CheckBox>(g, "enableCheck").Checked = true;
                Get<CheckBox>(g, "logCheck").Checked = true;
            }))
            {
                Assert.Equal(1, Get<ComboBox>(f, "modeCombo").SelectedIndex);
                Assert.Equal(new[] { Server, "evribex", "sa", "pw", "600", "dns1", "/tmp/evribex.mdb" },
                    new[] { "domainBox", "extraBox", "userNameBox", "passwordBox", "ttlBox", "hostNameBox2", "fileNameBox" }.Select(n => Get<TextBox>(f, n).Text));
                Assert.Equal(new[] { true, false, false, false, false, true },
                    new[] { "enableCheck", "autoStartCheck", "dnsCheck", "domainCheckBox", "ipv6Check", "logCheck" }.Select(n => Get<CheckBox>(f, n).Checked));
            }
        });
        Assert.Contains("Settings saved.", boxes);
    }

    [Fact]
    public void AdminModeSwitchShowsTheFieldsOfTheKind()
    {
        Ui(() =>
        {
            using (var f = new DnsAdminForm())
            {
                f.Show();
                var combo = Get<ComboBox>(f, "modeCombo");
                foreach (int mode in new[] { 1, 0 })
                {
                    combo.SelectedIndex = mode;
                    Assert.Equal(mode == 1, Get<TextBox>(f, "domainBox").Visible && Get<TextBox>(f, "passwordBox").Visible && Get<Label>(f, "addressLabel").Visible);
                    Assert.Equal(mode == 0, Get<TextBox>(f, "fileNameBox").Visible && Get<Button>(f, "browseButton").Visible);
                }
            }
        });
    }

    [Fact]
    public void AdminDataAccessConnectsWithTheSavedKind()
    {
        Ui(() =>
        {
            using (var f = Saved(0))
                Assert.Equal("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=/tmp/evribex.mdb", Get<DataAccess>(f, "configStore").ConnectionString);
            using (var f = Saved(1))
                Assert.Equal("Database=evribex;Data Source=" + Server + ";Password=pw;User ID=sa;Persist Security Info=True;", Get<DataAccess>(f, "configStore").ConnectionString);
        });
    }

    const string Zone = "; {0}\n$TTL 3600\n@ IN SOA ns1.{0}. hostmaster.{0}. (\n {1}\n 3600\n 600\n 604800\n 300\n 3600 )\n"
        + "@ IN NS ns1.{0}.\nns1 IN A 127.0.0.20\nwww IN A 127.0.0.21\nnotype IN 127.0.0.22\n@ IN MX 10 mail.{0}.\n";

    static DataTable Rows(string sql)
    {
        var table = new DataTable();
        new SqlDataAdapter(sql, "Database=evribex;Data Source=" + Server + ";Password=pw;User ID=sa;").Fill(table);
        return table;
    }

    [Fact]
    public void AdminConvertsZoneFilesToMyDns()
    {
        File.WriteAllText(Path.Combine(dir, "example.net.txt"), string.Format(Zone, "example.net", "2024010101"));
        File.WriteAllText(Path.Combine(dir, "example.org.txt"), string.Format(Zone, "example.org", "2024010102"));
        File.WriteAllText(Path.Combine(dir, "bad.org.txt"), string.Format(Zone, "bad.org", "notanumber"));
        string output = dir + ".sql";
        using (new SqlStub(14531, SqlStub.Schema))
        {
            Ui(() =>
            {
                using (var f = Saved(1))
                {
                    Get<TextBox>(f, "SourceFolderBox").Text = dir;
                    Get<TextBox>(f, "OutputFolderBox").Text = output;
                    Click(f, "ConvertButtonClick");
                }
            });
            Assert.Equal("example.net example.org", string.Join(" ", Rows("SELECT origin FROM soa ORDER BY origin").Rows.Cast<DataRow>().Select(r => r[0])));
            var records = Rows("SELECT soa.origin, name, type, data FROM rr JOIN soa ON soa.id = rr.zone WHERE origin = 'example.net' ORDER BY rr.id").Rows.Cast<DataRow>()
                .Select(r => string.Join(" ", r.ItemArray)).ToList();
            Assert.Equal(new[] { "example.net  NS ns1.example.net.", "example.net ns1 A 127.0.0.20", "example.net www A 127.0.0.21", "example.net  MX mail.example.net." }, records);
        }
        string script = File.ReadAllText(output);
        Assert.StartsWith("USE evribex;", script);
        Assert.Contains("SELECT COALESCE(MAX(id), 0) + 1, 'example.org', 'ns1.example.org.', 'hostmaster.example.org.', 2024010102, 3600, 600, 604800, 300, 3600 FROM soa;", script);
        Assert.DoesNotContain("bad.org", script);
        Assert.Equal(Path.Combine(dir, "bad.org.txt") + "Not a valid SQL Statement", File.ReadAllText(output + "SQLData.txt").Trim());
        Assert.Contains("Finished generation!", boxes);
        File.Delete(output);
        File.Delete(output + "SQLData.txt");
    }

    [Fact]
    public void AdminExportsTheDatabaseAsBindFiles()
    {
        using (new SqlStub(14532, SqlStub.Schema, SqlStub.Sample))
            Ui(() =>
            {
                using (var f = Saved(1, null, "127.0.0.1,14532"))
                {
                    Get<TextBox>(f, "domainInput").Text = dir;
                    Click(f, "ExportRecords");
                }
            });
        Assert.Contains("Login configuration file,zone.cfg and master domain file are generated sucessfully", boxes);
        string config = File.ReadAllText(Path.Combine(dir, "login_cfg.txt"));
        Assert.Contains("zone \"example.com\" in\r\n\r\n{\r\ntype master;\r\nfile \"example.com.zone\";\r\n};", config);
        Assert.Contains("zone \"0.0.127.in-addr.arpa\" in", config);
        string zone = File.ReadAllText(Path.Combine(dir, "named.example.com.zone"));
        Assert.Contains("\t(2024010101\t; serial", zone);
        Assert.Contains(" NS ns1.example.com", zone);
        Assert.Contains("www IN A 127.0.0.12", zone);
        Assert.Contains("@ IN MX mail.example.com", zone);
        Assert.Contains("12 IN PTR www.example.com", File.ReadAllText(Path.Combine(dir, "named.0.0.127.in-addr.arpa.zone")));
    }

    // Answers one query on 127.0.0.153:53 with an A (127.0.0.12) or an MX (10 mail.example.com) record
    static void Answer(UdpClient server)
    {
        var from = new IPEndPoint(IPAddress.Any, 0);
        var q = server.Receive(ref from);
        int type = q[q.Length - 3];
        var reply = q.ToList();
        reply[2] = 0x85; reply[7] = 1;
        reply.AddRange(new byte[] { 0xC0, 12, 0, (byte)type, 0, 1, 0, 0, 14, 16, 0 });
        byte[] data = type == 1 ? new byte[] { 127, 0, 0, 12 } : new byte[] { 0, 10, 4, (byte)'m', (byte)'a', (byte)'i', (byte)'l', 0xC0, 12 };
        reply.Add((byte)data.Length);
        reply.AddRange(data);
        server.Send(reply.ToArray(), reply.Count, from);
    }

    [Fact]
    public void AdminTestQueryDecodesAAndMx()
    {
        using (var server = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.153"), 53)))
            Ui(() =>
            {
                using (var f = new DnsAdminForm())
                {
                    var result = Get<TextBox>(f, "nameBox");
                    foreach (string[] t in new[] { new[] { "www.example.com", "A", "www.example.com A 127.0.0.12" }, new[] { "example.com", "MX", "example.com MX mail.example.com" } })
                    {
                        Get<TextBox>(f, "intervalBox").Text = t[0];
                        Get<ComboBox>(f, "recordTypeBox").SelectedItem = t[1];
                        Get<ComboBox>(f, "localAddressCombo").Text = "127.0.0.153";
                        Click(f, "SendQueryClick");
                        Answer(server);
                        for (int i = 0; i < 50 && result.Text.IndexOf(t[2]) < 0; i++) { Application.DoEvents(); Thread.Sleep(100); }
                        Assert.Contains("Query(" + t[0] + ") type(" + t[1] + ")\r\n" + t[2] + "\r\n", result.Text);
                    }
                }
            });
    }

    [Fact]
    public void AdminRegistrationShowsTheRefusal()
    {
        // the hub's name must point at this machine (.ci/run writes it), never at the address in the code
        Assert.Contains("127.0.0.1 www.evribex.jp", File.ReadAllText("/etc/hosts"));
        string hub = Path.Combine(SqlStub.RepoRoot, "stubs/RegistrationHub/bin/Debug/net48/RegistrationHub.exe");
        using (var p = Process.Start(new ProcessStartInfo("mono", hub) { UseShellExecute = false, RedirectStandardOutput = true }))
        {
            p.StandardOutput.ReadLine();
            Ui(() => { using (var f = new DnsAdminForm()) Click(f, "OnRefreshClick"); });
            p.Kill();
            p.WaitForExit();
        }
        Assert.Contains(boxes, b => b.StartsWith("Registration refused"));
        Ui(() => { using (var f = new DnsAdminForm()) Click(f, "OnRefreshClick"); });
        Assert.Contains(boxes, b => b.Contains("refused") && !b.StartsWith("Registration"));
    }
}
