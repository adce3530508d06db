/*
 * Reads each ".rev" zone file in the source folder, parses its SOA block and its NS, CNAME, TXT
 * and MX lines, and inserts them as rows into the dnszonetb table through configStore. Every line
 * first goes through NormalizeLine, which replaces punctuation with HTML-style character
 * references, and text values placed in SQL are passed through EscapeSql. A zone's SOA row must be
 * found or inserted first, because its dnszoneie id is what the record rows store. A failure in
 * one file is written to the log file, and processing moves on to the next file.
 */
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
            string[] files = Directory.GetFiles(SourceFolderBox.Text);
            int cnt = 0;

            StreamWriter exportWriter = new StreamWriter(Path.Combine(OutputFolderBox.Text, "BrataBexAdminExport.txt"), false);
            // The log gets one line per failed file: the path followed directly by the exception
            // message, with no separator.
            StreamWriter log = new StreamWriter(OutputFolderBox.Text + "/BrataBexAdminExportEN.txt", false);
            exportWriter.WriteLine("#+ Server=not+specified");

            while (cnt < files.Length)
            {
                string file = files[cnt++];
                StreamReader reader = null;
                try
                {
                    // The ".rev" test is case-sensitive, so ".REV" files are skipped, but the
                    // "excluded.rev" test ignores case.
                    if (file.Substring(file.Length - 4, 4) != ".rev") continue;
                    if (Path.GetFileName(file).ToLower() == "excluded.rev") continue;

                    reader = new StreamReader(file);
                    // Takes the text after the last dot once ".rev" is removed:
                    // "C:\zones\db.example.rev" gives "example". If the name has no dot, the whole
                    // path is used.
                    string zone = file.Replace(@".rev", "");
                    int start = zone.LastIndexOf(@".") + 1;
                    zone = zone.Substring(start, (zone.Length - zone.LastIndexOf(@".")) - 1);
                    reader.BaseStream.Seek(0, SeekOrigin.Begin);
                    bool soaFound = false;
                    // zoneId stays -1 and soaFound stays false until an SOA line resolves, so
                    // record lines before the SOA are ignored.
                    int zoneId = -1;

                    while (reader.Peek() > -1)
                    {
                        string raw = reader.ReadLine();
                        string line = NormalizeLine(raw);
                        if (line.Length < 2) continue;
                        // The comment check uses the raw line because NormalizeLine rewrites "/",
                        // "#" and ";" into references.
                        if (raw.Substring(0, 1) == "/" || raw.Substring(0, 1) == "#" || raw.Substring(0, 1) == ";") continue;

                        // IndexOf > 0 means "SOA" must appear after the first character; any
                        // substring match counts.
                        if (line.IndexOf("SOA") > 0)
                        {
                            string ns = line.Split(' ')[3].ToString();
                            string mail = line.Split(' ')[4].ToString();
                            // Each of the next six lines must hold its value as field 1 of a
                            // single-space split. If the file ends early, ReadLine returns null,
                            // NormalizeLine throws, and the file is logged.
                            line = NormalizeLine(reader.ReadLine());
                            string serial = line.Split(' ')[1].ToString();
                            line = NormalizeLine(reader.ReadLine());
                            string refresh = line.Split(' ')[1].ToString();
                            line = NormalizeLine(reader.ReadLine());
                            string retry = line.Split(' ')[1].ToString();
                            line = NormalizeLine(reader.ReadLine());
                            string expire = line.Split(' ')[1].ToString();
                            line = NormalizeLine(reader.ReadLine());
                            string minimum = line.Split(' ')[1].ToString();
                            line = NormalizeLine(reader.ReadLine());
                            string soaTtl = line.Split(' ')[1].ToString();

                            // Values outside the int range also fail here, because IsInteger
                            // rejects them.
                            if (!IsInteger(serial) || !IsInteger(refresh) || !IsInteger(retry) || !IsInteger(expire) || !IsInteger(minimum) || !IsInteger(soaTtl))
                                throw new Exception("Non - Numeric TTL");

                            DataTable existing = new DataView(configStore.GetDataTable("dnszonetb"), @"dnszonena = '" + EscapeSql(zone) + @"'", "", DataViewRowState.CurrentRows).ToTable();
                            // An existing zone only supplies its id; its stored SOA values are not
                            // updated.
                            if (existing.Rows.Count > 0)
                            {
                                DataRow row = existing.Rows[0];
                                zoneId = Convert.ToInt32(row["dnszoneie"].ToString());
                            }
                            else
                            {
                                string[] insertSoa = new string[] { "INSERT INTO dnszonetb VALUES('", EscapeSql(zone), "','dnszone-soa','SOA','IN','", EscapeSql(ns), "','", EscapeSql(mail), "','", serial, "','", refresh, "','", retry, "','", expire, "','", minimum, "','", soaTtl, "')" };
                                configStore.ExecuteOleDbNonQuery(string.Concat(insertSoa));
                                DataTable added = new DataView(configStore.GetDataTable("dnszonetb"), @"dnszonena = '" + EscapeSql(zone) + @"'", "", DataViewRowState.CurrentRows).ToTable();
                                if (added.Rows.Count > 0)
                                {
                                    DataRow row = added.Rows[0];
                                    zoneId = Convert.ToInt32(row["dnszoneie"].ToString());
                                }
                            }
                            // If the zone cannot be read back after the insert, soaFound stays
                            // false and the file's remaining records are skipped.
                            if (zoneId > -1)
                            {
                                soaFound = true;
                            }
                        }

                        if (!soaFound) continue;
                        // Each type must occur as a substring after position 0; the exact token is
                        // located below.
                        if (line.IndexOf("NS") <= 0 && line.IndexOf("CNAME") <= 0 && line.IndexOf("TXT") <= 0 && line.IndexOf("MX") <= 0) continue;

                        // The TTL is fixed, so the IsInteger check further down always passes.
                        string ttl = "21600";
                        string data = "";
                        string host = line.Split(' ')[0].ToString();
                        string[] fields = line.Split(' ');
                        if (fields.Length < 3) continue;

                        // If no field equals a type exactly (for example when only a host contains
                        // "NS"), typeIndex stays 0 and the host field is taken as the type.
                        int typeIndex = 0;
                        for (int i = 0; i < line.Split(' ').Length; i++)
                        {
                            string field = line.Split(' ')[i].ToString();
                            if (field == "NS" || field == "CNAME" || field == "TXT" || field == "MX")
                            {
                                typeIndex = i;
                                break;
                            }
                        }

                        string type = line.Split(' ')[typeIndex].ToString();
                        if (line.Split(' ').Length < typeIndex + 2) throw new Exception("Data Missing Format Error");
                        data = line.Split(' ')[typeIndex + 1].ToString();
                        // For "mail IN MX 10 mx1.example.", typeIndex is 2 and data "10" is
                        // numeric, so data becomes "mx1.example.". If that field is missing, the
                        // exception ends the file.
                        if (type == "MX" && IsInteger(data))
                        {
                            data = line.Split(' ')[typeIndex + 2].ToString();
                        }
                        if (!IsInteger(ttl)) throw new Exception("Non - Numeric TTL");
                        // A wildcard host is stored as an empty host name.
                        if (host == @"*") host = "";

                        object[] insertRecord = new object[] { "INSERT INTO dnszonetb VALUES('", zoneId, "','", EscapeSql(host), "','", EscapeSql(type), "','", EscapeSql(data), "','", ttl, "','admin','',getdate(),getdate(),'0','-1')" };
                        configStore.ExecuteOleDbNonQuery(string.Concat(insertRecord));
                    }
                    reader.Close();
                }
                catch (Exception e)
                {
                    // Rows already inserted for this file remain in the table; the remaining lines
                    // of the file are not read.
                    log.WriteLine(file + e.Message);
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                }
            }
            exportWriter.Close();
            log.Close();
            MessageBox.Show("Export BrataBex Data - OK");
        }

        string EscapeSql(string value)
        {
            // Doubles single quotes for SQL string literals; null becomes an empty string.
            return value == null ? "" : value.Replace("'", "''");
        }

        bool IsInteger(string value)
        {
            try
            {
                // An empty or non-numeric string throws and returns false; Convert.ToInt32 maps
                // null to 0, so null counts as an integer.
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
            // Percent signs are removed outright, not encoded.
            string str = line.Replace("%", "");

            str = str.Replace("CHAR(#", "#");
            // "#" is replaced before any step that emits "&#", so the references added later are
            // not escaped again.
            str = str.Replace("#", "&#");

            str = str.Replace("(", "&#40;");
            str = str.Replace(")", "&#41;");

            str = str.Replace(",", "&#44;");
            str = str.Replace("\'", "&#39;");

            str = str.Replace("\"", "&#34;");
            // "=" passes through "/#61" to reach "&#61;"; no literal "/#61" can remain, since "#"
            // was already rewritten.
            str = str.Replace("=", "/#61");
            str = str.Replace("/#61", "&#61;");

            str = str.Replace("!", "&#33;");
            str = str.Replace(">", "&gt;");

            str = str.Replace("<", "&lt;");
            // This also rewrites the semicolons of references made earlier, so "(" ends up as
            // "&#40&#59;" and ">" as "&gt&#59;".
            str = str.Replace(";", "&#59;");

            // "/" becomes "&#47" with no semicolon, and the ";" step has already run.
            str = str.Replace("/", "&#47");
            str = str.Replace("\\'", "&#39;");

            str = str.Replace("[", "&#91;");
            str = str.Replace("]", "&#93;");
            str = str.Replace(@"\", "&#92;");

            return str;
        }
    }
}
