using System;
using System.Collections;
using System.ServiceProcess;

namespace BrataBex
{
    public partial class DnsService : System.ServiceProcess.ServiceBase
    {
        public bool WriteAxfrResponse(DnsServer server)
        {
            if (server.Generation != 1 && server.Generation != 255)
            {
                server.Generation = 1;
            }
            server.WritePosition = 0;
            for (int index = 0; index < server.SendBuffer.Length; index++)
            {
                server.SendBuffer[index] = (byte)0;
            }
            int answerCount = 0;
            int authorityCount = 0;
            for (int index = 0; index < server.Zones.Count; index++)
            {
                MessageTemplate entry = (MessageTemplate)server.Zones[index];
                if (entry.Reason == string.Intern(StringDecoder.Decode("", 955646024)))
                {
                    authorityCount = authorityCount + 1;
                }
                else
                {
                    answerCount++;
                }
            }
            answerCount += server.Clients.Count;
            WriteUInt16(server, server.ProtocolVersion);
            if (server.IsListening)
            {
                WriteUInt16(server, 243);
            }
            else
            {
                WriteUInt16(server, 34176);
            }
            WriteUInt16(server, 1);
            WriteUInt16(server, answerCount);
            WriteUInt16(server, authorityCount);
            WriteUInt16(server, 0);
            WriteDomainName(server, server.LastError);
            WriteUInt16(server, server.Ttl);
            WriteUInt16(server, server.Generation);
            if (server.Clients.Count > 0)
            {
                TextResources soa = (TextResources)server.Clients[0];
                int length = GetDomainNameLength(server, soa.Subtitle) + GetDomainNameLength(server, soa.Notes) + 20;
                WriteResourceRecord(server, server.LastError, server.Ttl, server.Generation, System.Convert.ToInt64(soa.Terminator));
                WriteUInt16(server, length);
                WriteDomainName(server, soa.Subtitle);
                WriteDomainName(server, soa.Notes);
                WriteUInt32(server, System.Convert.ToInt64(soa.Body));
                WriteUInt32(server, System.Convert.ToInt64(soa.Footer));
                WriteUInt32(server, System.Convert.ToInt64(soa.Prefix));
                WriteUInt32(server, System.Convert.ToInt64(soa.Separator));
                WriteUInt32(server, System.Convert.ToInt64(soa.Suffix));
            }
            for (int index = 0; index < server.Zones.Count; index++)
            {
                MessageTemplate record = (MessageTemplate)server.Zones[index];
                string typeName = logger.RecordTypeToName(System.Convert.ToInt32(record.Reason));
                if (typeName == string.Intern(StringDecoder.Decode("", 429174828)))
                {
                    WriteResourceRecord(server, record.Detail, System.Convert.ToInt32(record.Reason), server.Generation, System.Convert.ToInt64(record.Category));
                    WriteUInt16(server, 2 + GetDomainNameLength(server, record.Source));
                    WriteUInt16(server, System.Convert.ToInt32(record.Code));
                    WriteDomainName(server, record.Source);
                }
                else if (typeName == string.Intern(StringDecoder.Decode("", 1583147648)))
                {
                    WriteResourceRecord(server, record.Detail, System.Convert.ToInt32(record.Reason), server.Generation, System.Convert.ToInt64(record.Category));
                    WriteUInt16(server, 4);
                    char[] separators = new char[] { '.' };
                    string[] octets = record.Source.Split(separators);
                    if (octets.Length < 4)
                    {
                        throw new Exception(string.Intern(StringDecoder.Decode("", 2022451676)) + record.Source + string.Intern(StringDecoder.Decode("", 746633046)));
                    }
                    WriteByte(server, Convert.ToInt32(octets[0].ToString()));
                    WriteByte(server, Convert.ToInt32(octets[1].ToString()));
                    WriteByte(server, Convert.ToInt32(octets[2].ToString()));
                    WriteByte(server, Convert.ToInt32(octets[3].ToString()));
                }
                else if (typeName == string.Intern(StringDecoder.Decode("", 709846731))
                    || typeName == string.Intern(StringDecoder.Decode("", 409340652))
                    || typeName == string.Intern(StringDecoder.Decode("", 1425022664)))
                {
                    WriteResourceRecord(server, record.Detail, System.Convert.ToInt32(record.Reason), server.Generation, System.Convert.ToInt64(record.Category));
                    WriteUInt16(server, GetDomainNameLength(server, record.Source));
                    WriteDomainName(server, record.Source);
                }
                else if (typeName == string.Intern(StringDecoder.Decode("", 81667753)))
                {
                    WriteResourceRecord(server, record.Detail, System.Convert.ToInt32(record.Reason), server.Generation, System.Convert.ToInt64(record.Category));
                    WriteUInt16(server, record.Source.Length + 1);
                    WriteByte(server, record.Source.Length);
                    WriteAsciiString(server, record.Source);
                }
                else
                {
                    server.IsListening = true;
                    logger.WriteExceptionLog(string.Intern(StringDecoder.Decode("", 712772290)), string.Intern(StringDecoder.Decode("", 1651549376)) + record.Source + string.Intern(StringDecoder.Decode("", 830513902)));
                }
            }
            return true;
        }

        public bool WriteIxfrResponse(DnsServer server)
        {
            server.WritePosition = 0;
            for (var index = 0; index < server.SendBuffer.Length; index++) server.SendBuffer[index] = 0;
            var answerCount = 0;
            var authorityCount = 0;
            for (var index = 0; index < server.Zones.Count; index++)
            {
                var entry = (MessageTemplate)server.Zones[index];
                if (entry.Reason == string.Intern(StringDecoder.Decode("", 2006438993))) authorityCount++; else answerCount++;
            }
            authorityCount += server.Clients.Count;
            WriteUInt16(server, server.ProtocolVersion);
            if (server.IsListening) WriteUInt16(server, 243); else WriteUInt16(server, 34176);
            WriteUInt16(server, 1);
            WriteUInt16(server, answerCount);
            WriteUInt16(server, authorityCount);
            WriteUInt16(server, 0);
            WriteDomainName(server, server.LastError);
            WriteUInt16(server, server.Ttl);
            WriteUInt16(server, server.Generation);
            if (server.Clients.Count > 0) {
                TextResources soa = (TextResources)server.Clients[0];
                int length = GetDomainNameLength(server, soa.Subtitle) + GetDomainNameLength(server, soa.Notes) + 20;
                WriteResourceRecord(server, server.LastError, server.Ttl, server.Generation, System.Convert.ToInt64(soa.Terminator));
                WriteUInt16(server, length);
                WriteDomainName(server, soa.Subtitle);
                WriteDomainName(server, soa.Notes);
                WriteUInt32(server, System.Convert.ToInt64(soa.Body));
                WriteUInt32(server, System.Convert.ToInt64(soa.Footer));
                WriteUInt32(server, System.Convert.ToInt64(soa.Prefix));
                WriteUInt32(server, System.Convert.ToInt64(soa.Separator));
                WriteUInt32(server, System.Convert.ToInt64(soa.Suffix));
            }
            for (var index = 0; index < server.Zones.Count; index++) {
                var record = (MessageTemplate)server.Zones[index];
                var typeName = logger.RecordTypeToName(System.Convert.ToInt32(record.Reason));
                if (typeName == string.Intern(StringDecoder.Decode("", 1256831288))) {
                    WriteResourceRecord(server, record.Detail, System.Convert.ToInt32(record.Reason), server.Generation, System.Convert.ToInt64(record.Category));
                    WriteUInt16(server, 2 + GetDomainNameLength(server, record.Source));
                    WriteUInt16(server, System.Convert.ToInt32(record.Code));
                    WriteDomainName(server, record.Source);
                }
                else if (typeName == string.Intern(StringDecoder.Decode("", 1050233109))) {
                    WriteResourceRecord(server, record.Detail, System.Convert.ToInt32(record.Reason), server.Generation, System.Convert.ToInt64(record.Category));
                    WriteUInt16(server, 4);
                    var values = record.Source.Split(new char[] { '.' });
                    if (values.Length < 4)
                        throw new Exception(string.Intern(StringDecoder.Decode("", 1238830478)) + record.Source + string.Intern(StringDecoder.Decode("", 2057150794)));
                    WriteByte(server, Convert.ToInt32(values[0].ToString()));
                    WriteByte(server, Convert.ToInt32(values[1].ToString()));
                    WriteByte(server, Convert.ToInt32(values[2].ToString()));
                    WriteByte(server, Convert.ToInt32(values[3].ToString()));
                }
                else if (typeName == string.Intern(StringDecoder.Decode("", 2016159545))
                    || typeName == string.Intern(StringDecoder.Decode("", 669909842))
                    || typeName == string.Intern(StringDecoder.Decode("", 1250966973))) {
                    WriteResourceRecord(server, record.Detail, System.Convert.ToInt32(record.Reason), server.Generation, System.Convert.ToInt64(record.Category));
                    WriteUInt16(server, GetDomainNameLength(server, record.Source));
                    WriteDomainName(server, record.Source);
                }
                else if (typeName == string.Intern(StringDecoder.Decode("", 265269384))) {
                    WriteResourceRecord(server, record.Detail, System.Convert.ToInt32(record.Reason), server.Generation, System.Convert.ToInt64(record.Category));
                    WriteUInt16(server, record.Source.Length + 1);
                    WriteByte(server, record.Source.Length);
                    WriteAsciiString(server, record.Source);
                }
                else {
                    server.IsListening = true;
                    var title = string.Intern(StringDecoder.Decode("", 1067000350));
                    var msg = string.Intern(StringDecoder.Decode("", 1423562091)) + record.Source + string.Intern(StringDecoder.Decode("", 86193239));
                    logger.WriteExceptionLog(title, msg);
                }
            }
            return true;
        }

        public int FindNameIndex(System.Collections.ArrayList names, string name) {
            var low = 0;
            var high = names.Count - 1;
            var prefix = name + string.Intern(StringDecoder.Decode("", 182440127));
            if (high < 0) return -1;
            var middle = (low + high) / 2;
            while (true) {
                int comparison = names[middle].ToString().CompareTo(prefix);
                if (comparison > 0) {
                    if (names[middle].ToString().IndexOf(prefix) == 0) return middle;
                    high = middle - 1;
                }
                else if (comparison == 0) {
                    return middle;
                }
                else {
                    low = middle + 1;
                }
                middle = (low + high) / 2;
                if (low > high) return -1;
            }
        }

        private ZoneCacheEntry FindZone(string name)
        {
            ZoneCacheEntry zone = (ZoneCacheEntry)hostTable[name];
            if (zone != null)
            {
                logger.WriteTimestampedLog(string.Intern(StringDecoder.Decode("", 1018152865)) + name + string.Intern(StringDecoder.Decode("", 918132915)));
                return zone;
            }
            logger.WriteTimestampedLog(string.Intern(StringDecoder.Decode("", 141437032)) + name + string.Intern(StringDecoder.Decode("", 118164088)));
            if (name.IndexOf('.') > -1)
            {
                return FindZone(name.Substring(name.IndexOf('.') + 1));
            }
            return null;
        }
    }
}
