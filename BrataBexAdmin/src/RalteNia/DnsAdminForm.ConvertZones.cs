using System;
using System.IO;
using System.Windows.Forms;

namespace RalteNia
{
    public partial class DnsAdminForm : System.Windows.Forms.Form
    {

        private static string SqlQuote(string value)
        {
            if (value == null)
            {
                return null;
            }
            return value.Replace("'", "''");
        }

        private void ConvertButtonClick(object sender, EventArgs e)
        {
            if (modeCombo.SelectedIndex == 0)
            {
                ConvertZoneFiles();
                return;
            }
            string[] filenames = Directory.GetFiles(SourceFolderBox.Text);
            StreamWriter schemaFile = new StreamWriter(Path.Combine(OutputFolderBox.Text, "SQLSchema.txt"), false);

            StreamWriter dataInsertFile = new StreamWriter(OutputFolderBox.Text + string.Intern(StringDecoder.Decode("SQLData.txt", 1866208965)), false);
            schemaFile.WriteLine(string.Intern(StringDecoder.Decode("USE evribex;", 200474777)));
            foreach (string file in filenames)
            {
                string filename = file;
                string file3 = filename;
                StreamReader rfsc = null;
                try
                {
                    string testforEvriBex = file3;
                    int x = file3.Length - 4;
                    if (testforEvriBex.Substring(x, 4) != string.Intern(StringDecoder.Decode(".txt", 2126556492)))
                    {
                        continue;
                    }

                    if (file3.ToLower() == string.Intern(StringDecoder.Decode("named.ca", 1063811553)))
                    {
                        continue;
                    }

                    rfsc = new StreamReader(file3);
                    string zone = file3.Replace(string.Intern(StringDecoder.Decode(";", 1522280948)), "");
                    zone = zone.Substring(zone.LastIndexOf(string.Intern(StringDecoder.Decode(",", 806929639))) + 1, zone.Length - zone.LastIndexOf(string.Intern(StringDecoder.Decode(",", 1605307776))) - 1);
                    rfsc.BaseStream.Seek(0L, SeekOrigin.Begin);
                    bool CheckThis = false;
                    string sqlCommand = "";
                    while (rfsc.Peek() > -1)
                    {
                        string line = NormalizeLine(rfsc.ReadLine());
                        if ((line.Length < 2))
                        {
                            continue;
                        }

                        if (((line.Substring(0, 1) == string.Intern(StringDecoder.Decode("", 964486217)))))
                        {
                            continue;
                        }

                        if (((line.Substring(0, 1) == string.Intern(StringDecoder.Decode("$", 206611055)))))
                        {
                            continue;
                        }

                        if (((line.Substring(0, 1) == string.Intern(StringDecoder.Decode("@", 948594640)))))
                        {
                            continue;
                        }

                        if ((line.IndexOf(string.Intern(StringDecoder.Decode(" ", 1174654396))) > 0))
                        {
                            String primaryDns = line.Split(' ')[3].ToString();
                            String adminMail = line.Split(' ')[4].ToString();
                            line = NormalizeLine(rfsc.ReadLine());
                            String serial = line.Split(' ')[1].ToString();
                            line = NormalizeLine(rfsc.ReadLine());
                            String refresh = line.Split(' ')[1].ToString();
                            line = NormalizeLine(rfsc.ReadLine());
                            String retry = line.Split(' ')[1].ToString();
                            line = NormalizeLine(rfsc.ReadLine());
                            String expire = line.Split(' ')[1].ToString();
                            line = NormalizeLine(rfsc.ReadLine());
                            String min = line.Split(' ')[1].ToString();
                            line = NormalizeLine(rfsc.ReadLine());
                            String soaTtl = line.Split(' ')[1].ToString();
                            if (!IsInteger(serial) || !IsInteger(refresh) || !IsInteger(retry) || !IsInteger(expire) || !IsInteger(min) || !IsInteger(soaTtl))
                            {
                                throw new Exception(string.Intern(StringDecoder.Decode("Not a valid SQL Statement", 1844516147)));
                            }

                            sqlCommand = string.Intern(StringDecoder.Decode("INSERT INTO soa ( origin,ns,mbox,serial,refresh,retry,expire,minimum,ttl ) VALUES ( '", 827252142)) + SqlQuote(zone) + string.Intern(StringDecoder.Decode("", 49758208)) + SqlQuote(zone) + string.Intern(StringDecoder.Decode("", 559633715)) + SqlQuote(zone) + string.Intern(StringDecoder.Decode("", 1164007707)) + SqlQuote(primaryDns) + string.Intern(StringDecoder.Decode("", 256974786)) + SqlQuote(adminMail) + string.Intern(StringDecoder.Decode("", 913543697)) + serial + string.Intern(StringDecoder.Decode("", 509280282)) + refresh + string.Intern(StringDecoder.Decode("", 2074831541)) + retry + string.Intern(StringDecoder.Decode("", 1853370061)) + expire + string.Intern(StringDecoder.Decode("','", 1259530011)) + min + string.Intern(StringDecoder.Decode(".','", 183201084)) + soaTtl + string.Intern(StringDecoder.Decode("','", 634696634));
                            sqlCommand = sqlCommand + string.Intern(StringDecoder.Decode("','", 1260435122)) + SqlQuote(zone) + string.Intern(StringDecoder.Decode("' );", 488675779));
                            CheckThis = true;
                        }

                        if (!CheckThis)
                        {
                            continue;
                        }

                        if (line.IndexOf(string.Intern(StringDecoder.Decode(" ", 261433495))) <= 0
                            && line.IndexOf(string.Intern(StringDecoder.Decode(" ", 1139982996))) <= 0
                            && line.IndexOf(string.Intern(StringDecoder.Decode("", 937421584))) <= 0
                            && line.IndexOf(string.Intern(StringDecoder.Decode(";", 1859225315))) <= 0)
                        {
                            continue;
                        }

                        string ttl = string.Intern(StringDecoder.Decode("", 1284086762));
                        string data = "";
                        string[] seg = line.Split(' ');
                        string name = seg[0].ToString();
                        if (seg.Length < 3)
                        {
                            continue;
                        }

                        int segNumber = 0;
                        for (int i = 0; i < seg.Length; i++)
                        {
                            string s = seg[i].ToString();
                            if (s == string.Intern(StringDecoder.Decode(" ", 2139403258))
                                || s == string.Intern(StringDecoder.Decode("IN", 1979610988))
                                || s == string.Intern(StringDecoder.Decode(")", 838000621))
                                || s == string.Intern(StringDecoder.Decode("SOA", 705024686)))
                            {
                                segNumber = i;
                                break;
                            }
                        }

                        string type = seg[segNumber].ToString();
                        if (seg.Length < segNumber + 2)
                        {
                            throw new Exception(string.Intern(StringDecoder.Decode("Can not detect the IN tag", 694937476)));
                        }

                        data = seg[(segNumber + 1)].ToString();
                        if (type == string.Intern(StringDecoder.Decode("@", 286140860)) && IsInteger(data))
                        {
                            data = seg[(segNumber + 2)].ToString();
                        }

                        if (!IsInteger(ttl))
                        {
                            throw new Exception(string.Intern(StringDecoder.Decode("Not a valid SQL Statement", 1713041349)));
                        }

                        if (name == string.Intern(StringDecoder.Decode("@", 1118239294)))
                        {
                            name = "";
                        }

                        sqlCommand = sqlCommand + string.Intern(StringDecoder.Decode("INSERT INTO rr ( zone, name, type, data,priority,ttl) VALUES ( (SELECT id FROM zone WHERE origin='", 445633064)) + SqlQuote(name) + string.Intern(StringDecoder.Decode("'), '", 725309602)) + SqlQuote(type) + string.Intern(StringDecoder.Decode("','", 398459259)) + SqlQuote(data) + string.Intern(StringDecoder.Decode("','", 2048261600)) + ttl + string.Intern(StringDecoder.Decode("' );", 1905841393));
                    }

                    rfsc.Close();
                    if (sqlCommand != "")
                    {
                        schemaFile.WriteLine(sqlCommand);
                        configStore.ExecuteSqlNonQuery(string.Intern(StringDecoder.Decode("GENERATED: ", 1312642828)) + sqlCommand);
                    }
                }
                catch (Exception failedToRead)
                {
                    dataInsertFile.WriteLine(file3 + failedToRead.Message);
                }
                finally
                {
                    if (rfsc != null)
                        rfsc.Close();
                }
            }

            schemaFile.Close();
            dataInsertFile.Close();
            MessageBox.Show(string.Intern(StringDecoder.Decode("Finished generation!", 237773044)));
        }
    }
}
