using System;
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace RalteNia
{
    public partial class DnsAdminForm : System.Windows.Forms.Form
    {
        void ConvertZoneFiles()
        {
            string[] dc = Directory.GetFiles(SourceFolderBox.Text);
            int cnt = 0;

            StreamWriter sw = new StreamWriter(Path.Combine(OutputFolderBox.Text, "BrataBexAdminExport.txt"), false);
            StreamWriter log = new StreamWriter(OutputFolderBox.Text + "/BrataBexAdminExportEN.txt", false);
            sw.WriteLine("#+ Server=not+specified");

            while (cnt < dc.Length)
            {
                string fn = dc[cnt++];
                StreamReader sr = null;
                try
                {
                    if (fn.Substring(fn.Length - 4, 4) != ".rev") continue;
                    if (Path.GetFileName(fn).ToLower() == "excluded.rev") continue;

                    sr = new StreamReader(fn);
                    string dn = fn.Replace(@".rev", "");
                    int osi = dn.LastIndexOf(@".") + 1;
                    dn = dn.Substring(osi, (dn.Length - dn.LastIndexOf(@".")) - 1);
                    sr.BaseStream.Seek(0, SeekOrigin.Begin);
                    bool th = false;
                    int ei = -1;

                    while (sr.Peek() > -1)
                    {
                        string raw = sr.ReadLine();
                        string s = NormalizeLine(raw);
                        if (s.Length < 2) continue;
                        if (raw.Substring(0, 1) == "/" || raw.Substring(0, 1) == "#" || raw.Substring(0, 1) == ";") continue;

                        if (s.IndexOf("SOA") > 0)
                        {
                            string ns = s.Split(' ')[3].ToString();
                            string mail = s.Split(' ')[4].ToString();
                            s = NormalizeLine(sr.ReadLine());
                            string d1 = s.Split(' ')[1].ToString();
                            s = NormalizeLine(sr.ReadLine());
                            string d2 = s.Split(' ')[1].ToString();
                            s = NormalizeLine(sr.ReadLine());
                            string d3 = s.Split(' ')[1].ToString();
                            s = NormalizeLine(sr.ReadLine());
                            string d4 = s.Split(' ')[1].ToString();
                            s = NormalizeLine(sr.ReadLine());
                            string d5 = s.Split(' ')[1].ToString();
                            s = NormalizeLine(sr.ReadLine());
                            string d6 = s.Split(' ')[1].ToString();

                            if (!IsInteger(d1) || !IsInteger(d2) || !IsInteger(d3) || !IsInteger(d4) || !IsInteger(d5) || !IsInteger(d6))
                                throw new Exception("Non - Numeric TTL");

                            DataTable ds = new DataView(configStore.GetDataTable("dnszonetb"), @"dnszonena = '" + EscapeSql(dn) + @"'", "", DataViewRowState.CurrentRows).ToTable();
                            if (ds.Rows.Count > 0)
                            {
                                DataRow dr = ds.Rows[0];
                                ei = Convert.ToInt32(dr["dnszoneie"].ToString());
                            }
                            else
                            {
                                string[] up = new string[] { "INSERT INTO dnszonetb VALUES('", EscapeSql(dn), "','dnszone-soa','SOA','IN','", EscapeSql(ns), "','", EscapeSql(mail), "','", d1, "','", d2, "','", d3, "','", d4, "','", d5, "','", d6, "')" };
                                configStore.ExecuteOleDbNonQuery(string.Concat(up));
                                DataTable dk = new DataView(configStore.GetDataTable("dnszonetb"), @"dnszonena = '" + EscapeSql(dn) + @"'", "", DataViewRowState.CurrentRows).ToTable();
                                if (dk.Rows.Count > 0)
                                {
                                    DataRow dr = dk.Rows[0];
                                    ei = Convert.ToInt32(dr["dnszoneie"].ToString());
                                }
                            }
                            if (ei > -1)
                            {
                                th = true;
                            }
                        }

                        if (!th) continue;
                        if (s.IndexOf("NS") <= 0 && s.IndexOf("CNAME") <= 0 && s.IndexOf("TXT") <= 0 && s.IndexOf("MX") <= 0) continue;

                        string ttl = "21600";
                        string vl = "";
                        string hi = s.Split(' ')[0].ToString();
                        string[] ca = s.Split(' ');
                        if (ca.Length < 3) continue;

                        int dl = 0;
                        for (int i = 0; i < s.Split(' ').Length; i++)
                        {
                            string dv = s.Split(' ')[i].ToString();
                            if (dv == "NS" || dv == "CNAME" || dv == "TXT" || dv == "MX")
                            {
                                dl = i;
                                break;
                            }
                        }

                        string dt = s.Split(' ')[dl].ToString();
                        if (s.Split(' ').Length < dl + 2) throw new Exception("Data Missing Format Error");
                        vl = s.Split(' ')[dl + 1].ToString();
                        if (dt == "MX" && IsInteger(vl))
                        {
                            vl = s.Split(' ')[dl + 2].ToString();
                        }
                        if (!IsInteger(ttl)) throw new Exception("Non - Numeric TTL");
                        if (hi == @"*") hi = "";

                        object[] out1 = new object[] { "INSERT INTO dnszonetb VALUES('", ei, "','", EscapeSql(hi), "','", EscapeSql(dt), "','", EscapeSql(vl), "','", ttl, "','admin','',getdate(),getdate(),'0','-1')" };
                        configStore.ExecuteOleDbNonQuery(string.Concat(out1));
                    }
                    sr.Close();
                }
                catch (Exception e)
                {
                    log.WriteLine(fn + e.Message);
                }
                finally
                {
                    if (sr != null)
                        sr.Close();
                }
            }
            sw.Close();
            log.Close();
            MessageBox.Show("Export BrataBex Data - OK");
        }

        string EscapeSql(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        bool IsInteger(string value)
        {
            try
            {
                int number = Convert.ToInt32(value);
                return true;
            }
            catch
            {
                return false;
            }
        }

        string NormalizeLine(string line)
        {
            string str = line;
            string str1 = str;


            str1 = str.Replace("%", "");
            string str2 = str1;

            str2 = str1.Replace("CHAR(#", "#");
            str2 = str2.Replace("#", "&#");
            str1 = str2;

            str2 = str1.Replace("(", "&#40;");
            str2 = str2.Replace(")", "&#41;");
            str1 = str2;

            str2 = str1.Replace(",", "&#44;");
            str2 = str2.Replace("\'", "&#39;");
            str1 = str2;

            string str3 = str1;

            str3 = str1.Replace("\"", "&#34;");
            str3 = str3.Replace("=", "/#61");
            str3 = str3.Replace("/#61", "&#61;");
            str2 = str3;

            str3 = str2.Replace("!", "&#33;");
            str3 = str3.Replace(">", "&gt;");
            str2 = str3;

            str3 = str2.Replace("<", "&lt;");
            str3 = str3.Replace(";", "&#59;");
            str2 = str3;

            str3 = str2.Replace("/", "&#47");
            str3 = str3.Replace("\\'", "&#39;");
            str2 = str3;

            str3 = str2.Replace("[", "&#91;");
            str3 = str3.Replace("]", "&#93;");
            str3 = str3.Replace(@"\", "&#92;");

            return str3;

        }
    }
}
