/*
 * Turns the zone text files in the source folder into SQL insert statements, unless the first mode
 * is selected, in which case ConvertZoneFiles does all the work. Each file that passes the name
 * filters is read through NormalizeLine. Lines before the start-of-authority record are ignored.
 * That record and the six lines after it form one soa insert, and later record lines each add an
 * rr insert to the same string. Each file's statements are written to the schema file and passed
 * to configStore.ExecuteSqlNonQuery, and any failure for a file is logged to the second output
 * file before the next file is tried.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace RalteNia
{
    public partial class DnsAdminForm : System.Windows.Forms.Form
    {

        /// <summary>
        /// Doubles every single quote so the value can sit inside a single-quoted SQL literal, for
        /// example ab'c becomes ab''c; null is returned as null rather than an empty string.
        /// </summary>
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
            // GetFiles returns full paths of the folder's top-level files; it runs outside the
            // per-file try, so a bad folder path ends the handler before any writer is opened.
            string[] filenames = Directory.GetFiles(SourceFolderBox.Text);
            // Both writers overwrite any existing file. The schema path is joined with
            // Path.Combine, while the second path is the folder text followed directly by the
            // decoded name.
            StreamWriter schemaFile = new StreamWriter(Path.Combine(OutputFolderBox.Text, "SQLSchema.txt"), false);

            StreamWriter dataInsertFile = new StreamWriter(OutputFolderBox.Text + StringDecoder.Decode("SQLData.txt", 1866208965), false);
            schemaFile.WriteLine(StringDecoder.Decode("USE evribex;", 200474777));
            foreach (string file in filenames)
            {
                // Declared outside the try so the finally block can close the file even when
                // parsing throws partway through it.
                StreamReader reader = null;
                try
                {
                    if (file.Substring(file.Length - 4, 4) != StringDecoder.Decode(".txt", 2126556492))
                    {
                        continue;
                    }

                    // The comparison uses the whole lowercased path, not only the file name.
                    if (file.ToLower() == StringDecoder.Decode("named.ca", 1063811553))
                    {
                        continue;
                    }

                    reader = new StreamReader(file);
                    string zone = file.Replace(StringDecoder.Decode(";", 1522280948), "");
                    // Keeps the text after the last occurrence of the decoded marker; if the
                    // marker is absent, LastIndexOf gives -1, so Substring(0, Length) keeps the
                    // whole string.
                    zone = zone.Substring(zone.LastIndexOf(StringDecoder.Decode(",", 806929639)) + 1, zone.Length - zone.LastIndexOf(StringDecoder.Decode(",", 1605307776)) - 1);
                    reader.BaseStream.Seek(0L, SeekOrigin.Begin);
                    // Gates record lines, so nothing read before the start-of-authority branch
                    // produces an rr insert.
                    bool soaFound = false;
                    string sqlCommand = "";
                    while (reader.Peek() > -1)
                    {
                        string line = NormalizeLine(reader.ReadLine());
                        // Skipping lines shorter than two characters also guarantees the
                        // Substring(0, 1) checks below have a character to read.
                        if (line.Length < 2)
                        {
                            continue;
                        }

                        if (line.Substring(0, 1) == StringDecoder.Decode("", 964486217))
                        {
                            continue;
                        }

                        if (line.Substring(0, 1) == StringDecoder.Decode("$", 206611055))
                        {
                            continue;
                        }

                        if (line.Substring(0, 1) == StringDecoder.Decode("@", 948594640))
                        {
                            continue;
                        }

                        // Takes the third and fourth tokens of this line, then reads six more
                        // lines straight from the reader and takes the second token of each. A
                        // line with too few tokens throws, and the catch discards everything built
                        // for the file.
                        if (line.IndexOf(StringDecoder.Decode(" ", 1174654396)) > 0)
                        {
                            String primaryDns = line.Split(' ')[3].ToString();
                            String adminMail = line.Split(' ')[4].ToString();
                            line = NormalizeLine(reader.ReadLine());
                            String serial = line.Split(' ')[1].ToString();
                            line = NormalizeLine(reader.ReadLine());
                            String refresh = line.Split(' ')[1].ToString();
                            line = NormalizeLine(reader.ReadLine());
                            String retry = line.Split(' ')[1].ToString();
                            line = NormalizeLine(reader.ReadLine());
                            String expire = line.Split(' ')[1].ToString();
                            line = NormalizeLine(reader.ReadLine());
                            String min = line.Split(' ')[1].ToString();
                            line = NormalizeLine(reader.ReadLine());
                            String soaTtl = line.Split(' ')[1].ToString();
                            if (!IsInteger(serial) || !IsInteger(refresh) || !IsInteger(retry) || !IsInteger(expire) || !IsInteger(min) || !IsInteger(soaTtl))
                            {
                                throw new Exception(StringDecoder.Decode("Not a valid SQL Statement", 1844516147));
                            }

                            // Assignment rather than appending, so a second matching line in the
                            // same file discards any statements gathered before it.
                            sqlCommand = StringDecoder.Decode("INSERT INTO soa ( origin,ns,mbox,serial,refresh,retry,expire,minimum,ttl ) VALUES ( '", 827252142) + SqlQuote(zone) + StringDecoder.Decode("", 49758208) + SqlQuote(zone) + StringDecoder.Decode("", 559633715) + SqlQuote(zone) + StringDecoder.Decode("", 1164007707) + SqlQuote(primaryDns) + StringDecoder.Decode("", 256974786) + SqlQuote(adminMail) + StringDecoder.Decode("", 913543697) + serial + StringDecoder.Decode("", 509280282) + refresh + StringDecoder.Decode("", 2074831541) + retry + StringDecoder.Decode("", 1853370061) + expire + StringDecoder.Decode("','", 1259530011) + min + StringDecoder.Decode(".','", 183201084) + soaTtl + StringDecoder.Decode("','", 634696634);
                            sqlCommand = sqlCommand + StringDecoder.Decode("','", 1260435122) + SqlQuote(zone) + StringDecoder.Decode("' );", 488675779);
                            // After this branch, line holds the last of the six consumed lines,
                            // and it goes on through the record checks in this same pass.
                            soaFound = true;
                        }

                        if (!soaFound)
                        {
                            continue;
                        }

                        if (line.IndexOf(StringDecoder.Decode(" ", 261433495)) <= 0
                            && line.IndexOf(StringDecoder.Decode(" ", 1139982996)) <= 0
                            && line.IndexOf(StringDecoder.Decode("", 937421584)) <= 0
                            && line.IndexOf(StringDecoder.Decode(";", 1859225315)) <= 0)
                        {
                            continue;
                        }

                        string ttl = StringDecoder.Decode("", 1284086762);
                        string data = "";
                        // Splitting on single spaces turns consecutive spaces into empty tokens,
                        // which shift the positions read below.
                        string[] seg = line.Split(' ');
                        string name = seg[0].ToString();
                        if (seg.Length < 3)
                        {
                            continue;
                        }

                        // If no token matches, segNumber stays 0 and the name token is also used
                        // as the type.
                        int segNumber = 0;
                        for (int i = 0; i < seg.Length; i++)
                        {
                            string s = seg[i].ToString();
                            if (s == StringDecoder.Decode(" ", 2139403258)
                                || s == StringDecoder.Decode("IN", 1979610988)
                                || s == StringDecoder.Decode(")", 838000621)
                                || s == StringDecoder.Decode("SOA", 705024686))
                            {
                                segNumber = i;
                                break;
                            }
                        }

                        string type = seg[segNumber].ToString();
                        // Requires a token after the type; for example, with segNumber 2 and three
                        // tokens, 3 < 4 throws.
                        if (seg.Length < segNumber + 2)
                        {
                            throw new Exception(StringDecoder.Decode("Can not detect the IN tag", 694937476));
                        }

                        data = seg[(segNumber + 1)].ToString();
                        if (type == StringDecoder.Decode("@", 286140860) && IsInteger(data))
                        {
                            // segNumber + 2 can fall past the last token; the resulting exception
                            // is caught and logged for the whole file.
                            data = seg[(segNumber + 2)].ToString();
                        }

                        // ttl comes from a fixed decoded value rather than from the line, so this
                        // check either passes for every record or fails every file.
                        if (!IsInteger(ttl))
                        {
                            throw new Exception(StringDecoder.Decode("Not a valid SQL Statement", 1713041349));
                        }

                        if (name == StringDecoder.Decode("@", 1118239294))
                        {
                            name = "";
                        }

                        // The zone column is filled by a subquery that matches origin against the
                        // record's name.
                        sqlCommand = sqlCommand + StringDecoder.Decode("INSERT INTO rr ( zone, name, type, data,priority,ttl) VALUES ( (SELECT id FROM zone WHERE origin='", 445633064) + SqlQuote(name) + StringDecoder.Decode("'), '", 725309602) + SqlQuote(type) + StringDecoder.Decode("','", 398459259) + SqlQuote(data) + StringDecoder.Decode("','", 2048261600) + ttl + StringDecoder.Decode("' );", 1905841393);
                    }

                    reader.Close();
                    // A file that never reaches the start-of-authority branch writes and executes
                    // nothing. If execution throws, the schema line has already been written and
                    // the error is still logged.
                    if (sqlCommand != "")
                    {
                        schemaFile.WriteLine(sqlCommand);
                        configStore.ExecuteSqlNonQuery(StringDecoder.Decode("GENERATED: ", 1312642828) + sqlCommand);
                    }
                }
                catch (Exception failedToRead)
                {
                    // The path is followed directly by the message, with no separator.
                    dataInsertFile.WriteLine(file + failedToRead.Message);
                }
                finally
                {
                    // Closing again after the earlier Close is harmless, because StreamReader
                    // allows repeated Close calls.
                    if (reader != null)
                        reader.Close();
                }
            }

            // The writers are closed only after every file has been processed.
            schemaFile.Close();
            dataInsertFile.Close();
            MessageBox.Show(StringDecoder.Decode("Finished generation!", 237773044));
        }
    }
}
