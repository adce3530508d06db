/*
 * Refreshes hostTable, an in-memory map from lowercased host names to ZoneCacheEntry objects,
 * either by handing off to SyncRecords or by running SQL through logger and reading the rows it
 * returns. The SQL path first runs a command built from StringDecoder.Decode text and a tag
 * derived from this machine's host name. It then queries rows that each carry SOA fields and may
 * carry one record. Consecutive rows with the same host name are merged into one entry, which
 * replaces any stored entry when the host name changes or the rows run out. On a non-full sync,
 * one extra statement is collected per committed entry and run after the loop.
 */
using System;
using System.Net;
using System.ServiceProcess;

namespace BrataBex
{
    public partial class DnsService : ServiceBase
    {
        public void Synchronize(bool fullSync)
        {
            // When DatabaseType matches, SyncRecords does the whole sync and none of the SQL below
            // runs.
            if (DatabaseType == StringDecoder.Decode("", 2048689864))
                SyncRecords(fullSync);
            else
            {
                try
                {
                    var sql = "";
                    var pendingSql = "";
                    var entryCount = 0;
                    logger.WriteActivityLog(StringDecoder.Decode("", 225405926));
                    // Every statement built in this call uses this one tag: a fixed prefix
                    // followed by the hash code of the machine's host name.
                    var hostTag = StringDecoder.Decode("", 232465254) + Dns.GetHostName().GetHashCode();
                    if (fullSync)
                    {
                        // A full sync runs one long command with hostTag placed at four points,
                        // then switches sql to a query that contains no tag.
                        sql = string.Concat(new string[] { StringDecoder.Decode("", 1227147289), hostTag, StringDecoder.Decode("", 1031527742), hostTag, StringDecoder.Decode("", 982622573) });
                        sql = sql + StringDecoder.Decode("", 834356075) + hostTag + StringDecoder.Decode("", 97088494);
                        sql += StringDecoder.Decode("", 1398064658);
                        sql += StringDecoder.Decode("", 1005662858);
                        sql += StringDecoder.Decode("", 1267594377);
                        sql += StringDecoder.Decode("", 335695790);
                        sql += StringDecoder.Decode("", 1693094060);
                        sql += StringDecoder.Decode("", 1107508377);
                        sql = sql + StringDecoder.Decode("", 1388956395) + hostTag + StringDecoder.Decode("", 1387029595);
                        sql = sql + StringDecoder.Decode("", 1992553411) + hostTag + StringDecoder.Decode("", 561649039);
                        logger.ExecuteSqlCommand(sql);
                        sql = StringDecoder.Decode("", 1782915006);
                    }
                    else
                    {
                        // An incremental sync runs a shorter command with hostTag placed twice,
                        // then queries with hostTag included.
                        sql = string.Concat(new string[] { StringDecoder.Decode("", 330984152), hostTag, StringDecoder.Decode("", 648385388), hostTag, StringDecoder.Decode("", 1808809027) });
                        logger.ExecuteSqlCommand(sql);
                        sql = StringDecoder.Decode("", 1560269238) + hostTag + StringDecoder.Decode("", 2080643546);
                    }
                    var table = logger.GetDataTable(sql);
                    // Holds the host being assembled across rows, and stays null until the first
                    // row passes the validity check.
                    ZoneCacheEntry entry = null;
                    for (var rowIndex = 0; rowIndex < table.Rows.Count; rowIndex++)
                    {
                        try
                        {
                            // Checked before the row is read, so with retryLimit 5 rows 0 to 5 are
                            // handled and row 6 returns. Returning skips the final commit and
                            // pendingSql.
                            if (rowIndex > retryLimit)
                            {
                                logger.WriteActivityLog(string.Concat(StringDecoder.Decode("", 810165996), retryLimit, StringDecoder.Decode("", 2070680069)));
                                return;
                            }
                            var row = table.Rows[rowIndex];
                            // Lowercases the name and strips trailing dots, so "Example.COM."
                            // becomes "example.com".
                            var hostName = row[StringDecoder.Decode("", 77866628)].ToString().ToLower().TrimEnd(new char[] { '.' });
                            if (Idn == StringDecoder.Decode("", 498011517))
                                hostName = Punycode.ToAscii(hostName);
                            // Applies only when the table has that column. A row that fails the
                            // check drops any cached entry for the host and is skipped, and the
                            // entry under construction is left unchanged.
                            if (table.Columns.IndexOf(StringDecoder.Decode("", 1679593613)) > -1 && !IsValidEntry(row[StringDecoder.Decode("", 1730929149)], row[StringDecoder.Decode("", 788759440)], row[StringDecoder.Decode("", 1056274134)]))
                            {
                                hostTable.Remove(hostName);
                                continue;
                            }
                            // Grouping depends on rows for a host arriving together. If a host's
                            // rows appear in two separate runs, the second run's entry replaces
                            // the first.
                            if (entry == null)
                                entry = new ZoneCacheEntry();
                            else if (entry.Soa.Origin != hostName)
                            {
                                hostTable.Remove(entry.Soa.Origin);
                                // Removing before adding replaces any entry already stored under
                                // the same host name.
                                hostTable.Add(entry.Soa.Origin, entry);
                                // Only the first 20 committed entries are logged.
                                if (entryCount < 20)
                                    logger.WriteActivityLog(string.Concat(StringDecoder.Decode("", 1284507903), entry.Soa.Origin, StringDecoder.Decode("", 868187625)));
                                // Adds one statement per committed entry, carrying hostTag, the
                                // entry's serial and its id.
                                if (!fullSync)
                                    pendingSql = string.Concat(new string[] { pendingSql, StringDecoder.Decode("", 1060728644), hostTag, StringDecoder.Decode("", 1393279100), entry.Soa.Serial, StringDecoder.Decode("", 1899636860), entry.Soa.Id });
                                entryCount++;
                                // entryCount counts committed hosts, so this second limit caps
                                // hosts, while the earlier check caps rows.
                                if (entryCount > retryLimit)
                                {
                                    logger.WriteActivityLog(string.Concat(StringDecoder.Decode("", 6136278), retryLimit, StringDecoder.Decode("", 1974823815)));
                                    return;
                                }
                                entry = new ZoneCacheEntry();
                            }
                            // Every row of a host overwrites these SOA fields, so the values from
                            // the last row of the group remain.
                            entry.Soa.Id = row[StringDecoder.Decode("", 1245760899)].ToString();
                            entry.Soa.Origin = hostName;
                            entry.Soa.Ns = row[StringDecoder.Decode("", 33653063)].ToString().TrimEnd(new char[] { '.' });
                            entry.Soa.Mbox = row[StringDecoder.Decode("", 1416505273)].ToString().TrimEnd(new char[] { '.' });
                            entry.Soa.Serial = row[StringDecoder.Decode("", 488995366)].ToString();
                            entry.Soa.Refresh = row["refresh"].ToString();
                            entry.Soa.Retry = row[StringDecoder.Decode("", 723534468)].ToString();
                            entry.Soa.Expire = row[StringDecoder.Decode("", 133442876)].ToString();
                            entry.Soa.Minimum = row[StringDecoder.Decode("", 700801407)].ToString();
                            entry.Soa.Ttl = row[StringDecoder.Decode("", 1596395275)].ToString();
                            // Rows without this value contribute only SOA fields and add no
                            // record.
                            if (row[StringDecoder.Decode("", 1066067291)] != null && row[StringDecoder.Decode("", 1904999539)].ToString() != "")
                            {
                                var record = new MessageTemplate();
                                var recordName = string.Concat(row[StringDecoder.Decode("", 1954928139)].ToString(), StringDecoder.Decode("", 84875615), hostName);
                                // After lowercasing, dots are stripped from both ends and then one
                                // substring is replaced throughout.
                                recordName = recordName.ToLower().TrimEnd(new char[] { '.' }).TrimStart(new char[] { '.' }).Replace(StringDecoder.Decode("", 1021224694), StringDecoder.Decode("", 1305013917));
                                if (Idn == StringDecoder.Decode("", 1075591705))
                                    recordName = Punycode.ToAscii(recordName);
                                record.Name = recordName;
                                // The type text is mapped through NameToRecordType and stored back
                                // as a string.
                                record.Type = logger.NameToRecordType(row[StringDecoder.Decode("", 44063963)].ToString()).ToString();
                                record.Data = row[StringDecoder.Decode("", 239805851)].ToString().TrimEnd(new char[] { '.' });
                                record.Preference = row[StringDecoder.Decode("", 20284915)].ToString();
                                record.Ttl = row[StringDecoder.Decode("", 107733573)].ToString();
                                // Convert.ToInt32 throws on non-numeric text. The catch below then
                                // logs the error and the record is dropped, but the SOA fields set
                                // from this row stay.
                                if (row[StringDecoder.Decode("", 311309655)] != null && row[StringDecoder.Decode("", 1644522071)].ToString() != "")
                                    record.View = Convert.ToInt32(row[StringDecoder.Decode("", 589108360)].ToString());
                                entry.Records.Add(record);
                                if (entryCount < 20)
                                    logger.WriteTimestampedLog(string.Concat(new string[] { StringDecoder.Decode("", 1699230338), record.Name, StringDecoder.Decode("", 1019747590), entry.Soa.Origin, StringDecoder.Decode("", 934848545), record.Type, StringDecoder.Decode("", 1581456689), record.Preference, StringDecoder.Decode("", 525980652), record.Ttl, StringDecoder.Decode("", 1472151719), record.Data, StringDecoder.Decode("", 2108693073) }));
                            }
                        }
                        catch (Exception it)
                        {
                            // A failing row is logged with its index and the loop moves on to the
                            // next row.
                            logger.WriteActivityLog(string.Concat(StringDecoder.Decode("", 1326733730), rowIndex.ToString(), StringDecoder.Decode("", 1080242774), it.Message));
                        }
                    }
                    // Commits the last host, because no change of host name follows it. entry is
                    // still null here when no row got past the validity check.
                    if (entry != null)
                    {
                        hostTable.Remove(entry.Soa.Origin);
                        hostTable.Add(entry.Soa.Origin, entry);
                    }
                    logger.WriteActivityLog(string.Concat(StringDecoder.Decode("", 1809012093), table.Rows.Count, StringDecoder.Decode("", 600329553)));
                    // Runs the collected statements once after all rows. Nothing runs on a full
                    // sync or when no entry was committed inside the loop.
                    if (!fullSync && pendingSql != "")
                        logger.ExecuteSqlCommand(pendingSql);
                }
                catch (Exception ex)
                {
                    // A failure in the commands or the query ends the sync, and any entries
                    // already stored stay in hostTable.
                    logger.WriteActivityLog(string.Concat(StringDecoder.Decode("", 667148344), ex.Message));
                }
            }
        }
    }
}
