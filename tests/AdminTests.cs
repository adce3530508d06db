using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RalteNia;
using Xunit;

// The admin (BrataBexAdmin) through its own handlers; each test runs on a UI thread whose timer answers every message box No.
public class AdminTests : IDisposable
{
    readonly List<string> boxes = new List<string>();
    readonly string dir = Path.Combine(Path.GetTempPath(), "admin-" + Guid.NewGuid().ToString("N"));

    public AdminTests() { Directory.CreateDirectory(dir); }

    public void Dispose()
    {
        // Removed after every test so a settings file from the export test does not carry over
        // into the next test.
        if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "Config/EvriBex.xml")) File.Delete(AppDomain.CurrentDomain.BaseDirectory + "Config/EvriBex.xml");
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// Runs body on an STA thread, which WinForms needs. The timer only ticks while a message loop
    /// is pumping, and a modal message box runs one, so each box is recorded and closed with No.
    /// </summary>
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
                    // Boxes are added on the UI thread and read on the test thread after Join.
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
        // Rethrown with the whole text of the original so its stack trace survives the thread hop.
        if (error != null) throw new Exception(error.ToString());
    }

    static T Get<T>(object o, string field) { return (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o); }
    static void Click(DnsAdminForm f, string handler) { f.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(object), typeof(EventArgs) }, null).Invoke(f, new object[] { null, EventArgs.Empty }); }

    [Fact]
    public void AdminModeSwitchShowsTheFieldsOfTheKind()
    {
        Ui(() =>
        {
            using (var f = new DnsAdminForm())
            {
                // Show is needed because a control on a form that was never shown always reports
                // Visible as false.
                f.Show();
                var combo = Get<ComboBox>(f, "modeCombo");
                // Going 1 then 0 checks each switch from the other mode, not just from the
                // starting state.
                foreach (int mode in new[] { 1, 0 })
                {
                    combo.SelectedIndex = mode;
                    Assert.Equal(mode == 1, Get<TextBox>(f, "serverBox").Visible && Get<TextBox>(f, "passwordBox").Visible && Get<Label>(f, "serverLabel").Visible);
                    Assert.Equal(mode == 0, Get<TextBox>(f, "fileNameBox").Visible && Get<Button>(f, "browseButton").Visible);
                }
            }
        });
    }

    [Fact]
    public void AdminExportsTheDatabaseAsBindFiles()
    {
        // the settings by the names that DataAccess reads them under
        var store = new DataAccess();
        foreach (string[] setting in new[] { new[] { "database", "evribex" }, new[] { "server", "127.0.0.1,14532" }, new[] { "uid", "sa" },
            new[] { "password", "pw" }, new[] { "dbserver", "MSSQL" } })
            store.AddSetting(setting[0], setting[1]);
        store.SaveSettings();
        using (new SqlStub(14532, SqlStub.Schema, SqlStub.Sample))
            Ui(() =>
            {
                using (var f = new DnsAdminForm())
                {
                    Get<TextBox>(f, "exportFolderBox").Text = dir;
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
        // addresses as they are, names fully qualified
        Assert.Contains("www IN A 127.0.0.12" + Environment.NewLine, zone);
        Assert.Contains("@ IN MX mail.example.com." + Environment.NewLine, zone);
        Assert.Contains("12 IN PTR www.example.com.", File.ReadAllText(Path.Combine(dir, "named.0.0.127.in-addr.arpa.zone")));
    }

    [Fact]
    public void AdminConvertWritesItsScriptIntoTheOutputFolder()
    {
        string zones = Directory.CreateDirectory(Path.Combine(dir, "zones")).FullName;
        string output = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;
        File.WriteAllText(Path.Combine(zones, "example.com.txt"), "@ IN SOA ns1.example.com. hostmaster.example.com. (\n");
        Ui(() =>
        {
            using (var f = new DnsAdminForm())
            {
                Get<ComboBox>(f, "modeCombo").SelectedIndex = 1;
                Get<TextBox>(f, "SourceFolderBox").Text = zones;
                Get<TextBox>(f, "OutputFolderBox").Text = output;
                Click(f, "ConvertButtonClick");
            }
        });
        Assert.True(File.Exists(Path.Combine(output, "SQLSchema.txt")));
    }

    // Answers one query on 127.0.0.153:53 with an A (127.0.0.12) or an MX (10 mail.example.com) record
    static void Answer(UdpClient server)
    {
        var from = new IPEndPoint(IPAddress.Any, 0);
        var q = server.Receive(ref from);
        // A question ends with QTYPE and QCLASS, two bytes each, so Length-3 is the low byte of
        // the type.
        int type = q[q.Length - 3];
        var reply = q.ToList();
        // Sets the answer flags in byte 2 and an answer count of 1 in byte 7.
        reply[2] = 0x85; reply[7] = 1;
        // 0xC0,12 points back to the question name at offset 12. TTL 0x0E10 is 3600. The last 0 is
        // the high byte of the data length added next.
        reply.AddRange(new byte[] { 0xC0, 12, 0, (byte)type, 0, 1, 0, 0, 14, 16, 0 });
        // MX data is preference 10, then "mail" followed by a pointer to offset 12, so it reads
        // mail.<queried name>.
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
                    f.Show();
                    var result = Get<TextBox>(f, "queryResultBox");
                    var ui = Thread.CurrentThread;
                    bool elsewhere = false;
                    // Every update of the result box must happen on the UI thread. A change from
                    // any other thread sets this flag.
                    result.TextChanged += (s, e) => elsewhere |= Thread.CurrentThread != ui;
                    foreach (string[] t in new[] { new[] { "www.example.com", "A", "www.example.com A 127.0.0.12" }, new[] { "example.com", "MX", "example.com MX mail.example.com" } })
                    {
                        Get<TextBox>(f, "queryNameBox").Text = t[0];
                        Get<ComboBox>(f, "recordTypeBox").SelectedItem = t[1];
                        Get<ComboBox>(f, "localAddressCombo").Text = "127.0.0.153";
                        Click(f, "SendQueryClick");
                        Answer(server);
                        // Waits up to 50 × 100 ms = 5 s, pumping messages so the answer can reach
                        // the box.
                        for (int i = 0; i < 50 && result.Text.IndexOf(t[2]) < 0; i++) { Application.DoEvents(); Thread.Sleep(100); }
                        Assert.Contains("Query(" + t[0] + ") type(" + t[1] + ")\r\n" + t[2] + "\r\n", result.Text);
                    }
                    Assert.False(elsewhere);

                    // a long answer: a name that starts past offset 1024
                    var reply = new List<byte> { 0x12, 0x34, 0x85, 0x80, 0, 1, 0, 2, 0, 0, 0, 0, 1, (byte)'a', 0, 0, 1, 0, 1 };
                    // The first answer is a TXT record with 0x03E8 = 1000 bytes of data. 12 header
                    // + 7 question + 12 record bytes + 1000 put the next name at offset 1031.
                    reply.AddRange(new byte[] { 0xC0, 12, 0, 16, 0, 1, 0, 0, 14, 16, 0x03, 0xE8 });
                    reply.AddRange(Enumerable.Repeat((byte)'x', 1000));
                    reply.AddRange(new byte[] { 3, (byte)'w', (byte)'w', (byte)'w', 7, (byte)'e', (byte)'x', (byte)'a', (byte)'m', (byte)'p', (byte)'l', (byte)'e',
                        3, (byte)'c', (byte)'o', (byte)'m', 0, 0, 1, 0, 1, 0, 0, 14, 16, 0, 4, 127, 0, 0, 12 });
                    Assert.Contains("www.example.com A 127.0.0.12\r\n", f.DecodeResponse(reply.ToArray()));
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
            // Blocks until the hub prints its first line, so the click only comes once it is
            // listening.
            p.StandardOutput.ReadLine();
            Ui(() => { using (var f = new DnsAdminForm()) Click(f, "OnRegisterClick"); });
            p.Kill();
            p.WaitForExit();
        }
        Assert.Contains(boxes, b => b.StartsWith("Registration refused"));
        // With the hub stopped, the refusal comes from the connection instead of from the hub.
        Ui(() => { using (var f = new DnsAdminForm()) Click(f, "OnRegisterClick"); });
        Assert.Contains(boxes, b => b.Contains("refused") && !b.StartsWith("Registration"));
    }
}
