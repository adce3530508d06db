using System;
using System.Net;
using System.ServiceProcess;

namespace BrataBex
{
    public partial class DnsService : ServiceBase
    {
        public void Synchronize(bool fullSync)
        {
            if (DatabaseType == string.Intern(StringDecoder.Decode("", 2048689864)))
                SyncRecords(fullSync);
            else
            {
                try
                {
                    var sql = "";
                    var pendingSql = "";
                    var entryCount = 0;
                    logger.WriteActivityLog(string.Intern(StringDecoder.Decode("", 225405926)));
                    var hostTag = string.Intern(StringDecoder.Decode("", 232465254)) + Dns.GetHostName().GetHashCode();
                    if (fullSync)
                    {
                        sql = string.Concat(new string[] { string.Intern(StringDecoder.Decode("", 1227147289)), hostTag, string.Intern(StringDecoder.Decode("", 1031527742)), hostTag, string.Intern(StringDecoder.Decode("", 982622573)) });
                        sql = sql + string.Intern(StringDecoder.Decode("", 834356075)) + hostTag + string.Intern(StringDecoder.Decode("", 97088494));
                        sql += string.Intern(StringDecoder.Decode("", 1398064658));
                        sql += string.Intern(StringDecoder.Decode("", 1005662858));
                        sql += string.Intern(StringDecoder.Decode("", 1267594377));
                        sql += string.Intern(StringDecoder.Decode("", 335695790));
                        sql += string.Intern(StringDecoder.Decode("", 1693094060));
                        sql += string.Intern(StringDecoder.Decode("", 1107508377));
                        sql = sql + string.Intern(StringDecoder.Decode("", 1388956395)) + hostTag + string.Intern(StringDecoder.Decode("", 1387029595));
                        sql = sql + string.Intern(StringDecoder.Decode("", 1992553411)) + hostTag + string.Intern(StringDecoder.Decode("", 561649039));
                        logger.ExecuteSqlCommand(sql);
                        sql = string.Intern(StringDecoder.Decode("", 1782915006));
                    }
                    else
                    {
                        sql = string.Concat(new string[] { string.Intern(StringDecoder.Decode("", 330984152)), hostTag, string.Intern(StringDecoder.Decode("", 648385388)), hostTag, string.Intern(StringDecoder.Decode("", 1808809027)) });
                        logger.ExecuteSqlCommand(sql);
                        sql = string.Intern(StringDecoder.Decode("", 1560269238)) + hostTag + string.Intern(StringDecoder.Decode("", 2080643546));
                    }
                    var table = logger.GetDataTable(sql);
                    ZoneCacheEntry entry = null;
                    for (var rowIndex = 0; rowIndex < table.Rows.Count; rowIndex++)
                    {
                        try
                        {
                            if (rowIndex > retryLimit)
                            {
                                logger.WriteActivityLog(string.Concat(string.Intern(StringDecoder.Decode("", 810165996)), retryLimit, string.Intern(StringDecoder.Decode("", 2070680069))));
                                return;
                            }
                            var row = table.Rows[rowIndex];
                            var hostName = row[string.Intern(StringDecoder.Decode("", 77866628))].ToString().ToLower().TrimEnd(new char[] { '.' });
                            if (Idn == string.Intern(StringDecoder.Decode("", 498011517)))
                                hostName = Punycode.ToAscii(hostName);
                            if (table.Columns.IndexOf(string.Intern(StringDecoder.Decode("", 1679593613))) > -1 && !IsValidEntry(row[string.Intern(StringDecoder.Decode("", 1730929149))], row[string.Intern(StringDecoder.Decode("", 788759440))], row[string.Intern(StringDecoder.Decode("", 1056274134))]))
                            {
                                hostTable.Remove(hostName);
                                continue;
                            }
                            if (entry == null)
                                entry = new ZoneCacheEntry();
                            else if (entry.Soa.Origin != hostName)
                            {
                                hostTable.Remove(entry.Soa.Origin);
                                hostTable.Add(entry.Soa.Origin, entry);
                                if (entryCount < 20)
                                    logger.WriteActivityLog(string.Concat(string.Intern(StringDecoder.Decode("", 1284507903)), entry.Soa.Origin, string.Intern(StringDecoder.Decode("", 868187625))));
                                if (!fullSync)
                                    pendingSql = string.Concat(new string[] { pendingSql, string.Intern(StringDecoder.Decode("", 1060728644)), hostTag, string.Intern(StringDecoder.Decode("", 1393279100)), entry.Soa.Serial, string.Intern(StringDecoder.Decode("", 1899636860)), entry.Soa.Id });
                                entryCount++;
                                if (entryCount > retryLimit)
                                {
                                    logger.WriteActivityLog(string.Concat(string.Intern(StringDecoder.Decode("", 6136278)), retryLimit, string.Intern(StringDecoder.Decode("", 1974823815))));
                                    return;
                                }
                                entry = new ZoneCacheEntry();
                            }
                            entry.Soa.Id = row[string.Intern(StringDecoder.Decode("", 1245760899))].ToString();
                            entry.Soa.Origin = hostName;
                            entry.Soa.Ns = row[string.Intern(StringDecoder.Decode("", 33653063))].ToString().TrimEnd(new char[] { '.' });
                            entry.Soa.Mbox = row[string.Intern(StringDecoder.Decode("", 1416505273))].ToString().TrimEnd(new char[] { '.' });
                            entry.Soa.Serial = row[string.Intern(StringDecoder.Decode("", 488995366))].ToString();
                            entry.Soa.Refresh = row["refresh"].ToString();
                            entry.Soa.Retry = row[string.Intern(StringDecoder.Decode("", 723534468))].ToString();
                            entry.Soa.Expire = row[string.Intern(StringDecoder.Decode("", 133442876))].ToString();
                            entry.Soa.Minimum = row[string.Intern(StringDecoder.Decode("", 700801407))].ToString();
                            entry.Soa.Ttl = row[string.Intern(StringDecoder.Decode("", 1596395275))].ToString();
                            if (row[string.Intern(StringDecoder.Decode("", 1066067291))] != null && row[string.Intern(StringDecoder.Decode("", 1904999539))].ToString() != "")
                            {
                                var record = new MessageTemplate();
                                var recordName = string.Concat(row[string.Intern(StringDecoder.Decode("", 1954928139))].ToString(), string.Intern(StringDecoder.Decode("", 84875615)), hostName);
                                recordName = recordName.ToLower().TrimEnd(new char[] { '.' }).TrimStart(new char[] { '.' }).Replace(string.Intern(StringDecoder.Decode("", 1021224694)), string.Intern(StringDecoder.Decode("", 1305013917)));
                                if (Idn == string.Intern(StringDecoder.Decode("", 1075591705)))
                                    recordName = Punycode.ToAscii(recordName);
                                record.Name = recordName;
                                record.Type = logger.NameToRecordType(row[string.Intern(StringDecoder.Decode("", 44063963))].ToString()).ToString();
                                record.Data = row[string.Intern(StringDecoder.Decode("", 239805851))].ToString().TrimEnd(new char[] { '.' });
                                record.Preference = row[string.Intern(StringDecoder.Decode("", 20284915))].ToString();
                                record.Ttl = row[string.Intern(StringDecoder.Decode("", 107733573))].ToString();
                                if (row[string.Intern(StringDecoder.Decode("", 311309655))] != null && row[string.Intern(StringDecoder.Decode("", 1644522071))].ToString() != "")
                                    record.View = Convert.ToInt32(row[string.Intern(StringDecoder.Decode("", 589108360))].ToString());
                                entry.Records.Add(record);
                                if (entryCount < 20)
                                    logger.WriteTimestampedLog(string.Concat(new string[] { string.Intern(StringDecoder.Decode("", 1699230338)), record.Name, string.Intern(StringDecoder.Decode("", 1019747590)), entry.Soa.Origin, string.Intern(StringDecoder.Decode("", 934848545)), record.Type, string.Intern(StringDecoder.Decode("", 1581456689)), record.Preference, string.Intern(StringDecoder.Decode("", 525980652)), record.Ttl, string.Intern(StringDecoder.Decode("", 1472151719)), record.Data, string.Intern(StringDecoder.Decode("", 2108693073)) }));
                            }
                        }
                        catch (Exception it)
                        {
                            logger.WriteActivityLog(string.Concat(string.Intern(StringDecoder.Decode("", 1326733730)), rowIndex.ToString(), string.Intern(StringDecoder.Decode("", 1080242774)), it.Message));
                        }
                    }
                    if (entry != null)
                    {
                        hostTable.Remove(entry.Soa.Origin);
                        hostTable.Add(entry.Soa.Origin, entry);
                    }
                    logger.WriteActivityLog(string.Concat(string.Intern(StringDecoder.Decode("", 1809012093)), table.Rows.Count, string.Intern(StringDecoder.Decode("", 600329553))));
                    if (!fullSync && pendingSql != "")
                        logger.ExecuteSqlCommand(pendingSql);
                }
                catch (Exception ex)
                {
                    logger.WriteActivityLog(string.Concat(string.Intern(StringDecoder.Decode("", 667148344)), ex.Message));
                }
            }
        }
    }
}
