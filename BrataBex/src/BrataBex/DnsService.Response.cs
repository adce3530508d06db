/*
 * Serializes a prepared DnsServer reply into its SendBuffer as a DNS message, and looks names up
 * in a sorted list and in the zone table. Both writers clear the buffer, reset WritePosition and
 * count records. They then write the header, the single question, an optional SOA record and each
 * answer through shared Write* helpers that advance WritePosition. The two writers differ in
 * whether the SOA entries are counted as answers or as authority records. FindZone walks from a
 * full name toward its parent names until hostTable yields an entry.
 */
using System;
using System.Collections;
using System.ServiceProcess;

namespace BrataBex
{
    public partial class DnsService : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// Builds the whole reply in one pass. Counts are taken before anything is written because
        /// the header comes before the records it counts. Returns true whenever it completes; a
        /// short or non-numeric dotted value throws out of the method instead.
        /// </summary>
        public bool WriteResponse(DnsServer reply)
        {
            // Any class other than 1 or 255 is replaced with 1 before it is echoed in the question
            // and reused for every record.
            if (reply.ReplyClass != 1 && reply.ReplyClass != 255)
            {
                reply.ReplyClass = 1;
            }
            // Zeroing the whole buffer and rewinding the cursor lets one DnsServer be reused;
            // bytes past the new message stay zero instead of holding an earlier reply.
            reply.WritePosition = 0;
            for (int index = 0; index < reply.SendBuffer.Length; index++)
            {
                reply.SendBuffer[index] = 0;
            }
            int answerCount = 0;
            int authorityCount = 0;
            // Entries whose Type matches the decoded value go to the authority count and the rest
            // to the answer count, yet all of them are written in list order by the loop further
            // down.
            for (int index = 0; index < reply.Answers.Count; index++)
            {
                MessageTemplate entry = (MessageTemplate)reply.Answers[index];
                if (entry.Type == StringDecoder.Decode("", 955646024))
                {
                    authorityCount = authorityCount + 1;
                }
                else
                {
                    answerCount++;
                }
            }
            // Here the SOA entries join the answer count; WriteSoaAuthorityResponse adds them to
            // the authority count instead.
            answerCount += reply.SoaAnswers.Count;
            // Six 16-bit header fields follow: the request id, a flag word chosen by WriteFailed
            // as it stands at this point, a question count of one, the two counts above and zero
            // additional records.
            WriteUInt16(reply, reply.Id);
            if (reply.WriteFailed)
            {
                WriteUInt16(reply, 243);
            }
            else
            {
                WriteUInt16(reply, 34176);
            }
            WriteUInt16(reply, 1);
            WriteUInt16(reply, answerCount);
            WriteUInt16(reply, authorityCount);
            WriteUInt16(reply, 0);
            // The question echoes ReplyName, ReplyType and the possibly adjusted ReplyClass.
            WriteDomainName(reply, reply.ReplyName);
            WriteUInt16(reply, reply.ReplyType);
            WriteUInt16(reply, reply.ReplyClass);
            if (reply.SoaAnswers.Count > 0)
            {
                TextResources soa = (TextResources)reply.SoaAnswers[0];
                // The data length is both names plus 20 bytes for the five 32-bit values written
                // below; for example, names of 12 and 15 bytes give 47.
                int length = GetDomainNameLength(reply, soa.Ns) + GetDomainNameLength(reply, soa.Mbox) + 20;
                // Only the first SOA entry is written, under the question's name and type, with
                // its data in the fixed order Ns, Mbox, Serial, Refresh, Retry, Expire, Minimum.
                WriteResourceRecord(reply, reply.ReplyName, reply.ReplyType, reply.ReplyClass, System.Convert.ToInt64(soa.Ttl));
                WriteUInt16(reply, length);
                WriteDomainName(reply, soa.Ns);
                WriteDomainName(reply, soa.Mbox);
                WriteUInt32(reply, System.Convert.ToInt64(soa.Serial));
                WriteUInt32(reply, System.Convert.ToInt64(soa.Refresh));
                WriteUInt32(reply, System.Convert.ToInt64(soa.Retry));
                WriteUInt32(reply, System.Convert.ToInt64(soa.Expire));
                WriteUInt32(reply, System.Convert.ToInt64(soa.Minimum));
            }
            for (int index = 0; index < reply.Answers.Count; index++)
            {
                MessageTemplate record = (MessageTemplate)reply.Answers[index];
                // Dispatch is on the type name from logger.RecordTypeToName, not on the numeric
                // type. Each written record starts with WriteResourceRecord followed by its own
                // 16-bit data length.
                string typeName = logger.RecordTypeToName(System.Convert.ToInt32(record.Type));
                if (typeName == StringDecoder.Decode("", 429174828))
                {
                    WriteResourceRecord(reply, record.Name, System.Convert.ToInt32(record.Type), reply.ReplyClass, System.Convert.ToInt64(record.Ttl));
                    // Data here is a 16-bit Preference and then a domain name, so the length is 2
                    // plus the name's encoded length.
                    WriteUInt16(reply, 2 + GetDomainNameLength(reply, record.Data));
                    WriteUInt16(reply, System.Convert.ToInt32(record.Preference));
                    WriteDomainName(reply, record.Data);
                }
                else if (typeName == StringDecoder.Decode("", 1583147648))
                {
                    WriteResourceRecord(reply, record.Name, System.Convert.ToInt32(record.Type), reply.ReplyClass, System.Convert.ToInt64(record.Ttl));
                    WriteUInt16(reply, 4);
                    char[] separators = new char[] { '.' };
                    string[] octets = record.Data.Split(separators);
                    // Fewer than four parts throws after the record header and length are already
                    // in the buffer; parts beyond the fourth are ignored.
                    if (octets.Length < 4)
                    {
                        throw new Exception(StringDecoder.Decode("", 2022451676) + record.Data + StringDecoder.Decode("", 746633046));
                    }
                    WriteByte(reply, Convert.ToInt32(octets[0].ToString()));
                    WriteByte(reply, Convert.ToInt32(octets[1].ToString()));
                    WriteByte(reply, Convert.ToInt32(octets[2].ToString()));
                    WriteByte(reply, Convert.ToInt32(octets[3].ToString()));
                }
                else if (typeName == StringDecoder.Decode("", 709846731)
                    || typeName == StringDecoder.Decode("", 409340652)
                    || typeName == StringDecoder.Decode("", 1425022664))
                {
                    WriteResourceRecord(reply, record.Name, System.Convert.ToInt32(record.Type), reply.ReplyClass, System.Convert.ToInt64(record.Ttl));
                    // All three of these type names share one layout: the data is a single domain
                    // name, and its encoded length is the data length.
                    WriteUInt16(reply, GetDomainNameLength(reply, record.Data));
                    WriteDomainName(reply, record.Data);
                }
                else if (typeName == StringDecoder.Decode("", 81667753))
                {
                    WriteResourceRecord(reply, record.Name, System.Convert.ToInt32(record.Type), reply.ReplyClass, System.Convert.ToInt64(record.Ttl));
                    // The length counts one prefix byte plus one per character: "hello" gives 6,
                    // then the byte 5, then the five characters.
                    WriteUInt16(reply, record.Data.Length + 1);
                    WriteByte(reply, record.Data.Length);
                    WriteAsciiString(reply, record.Data);
                }
                else
                {
                    // For an unmatched type name, no bytes are written for this record,
                    // WriteFailed is set, the record's Data is logged and the loop continues with
                    // the next entry.
                    reply.WriteFailed = true;
                    logger.WriteExceptionLog(StringDecoder.Decode("", 712772290), StringDecoder.Decode("", 1651549376) + record.Data + StringDecoder.Decode("", 830513902));
                }
            }
            return true;
        }

        /// <summary>
        /// Same layout as WriteResponse, except that ReplyClass is left unchanged and the SOA
        /// entries are counted as authority records.
        /// </summary>
        public bool WriteSoaAuthorityResponse(DnsServer reply)
        {
            reply.WritePosition = 0;
            for (var index = 0; index < reply.SendBuffer.Length; index++) reply.SendBuffer[index] = 0;
            var answerCount = 0;
            var authorityCount = 0;
            for (var index = 0; index < reply.Answers.Count; index++)
            {
                var entry = (MessageTemplate)reply.Answers[index];
                if (entry.Type == StringDecoder.Decode("", 2006438993)) authorityCount++; else answerCount++;
            }
            authorityCount += reply.SoaAnswers.Count;
            WriteUInt16(reply, reply.Id);
            if (reply.WriteFailed) WriteUInt16(reply, 243); else WriteUInt16(reply, 34176);
            WriteUInt16(reply, 1);
            WriteUInt16(reply, answerCount);
            WriteUInt16(reply, authorityCount);
            WriteUInt16(reply, 0);
            WriteDomainName(reply, reply.ReplyName);
            WriteUInt16(reply, reply.ReplyType);
            WriteUInt16(reply, reply.ReplyClass);
            if (reply.SoaAnswers.Count > 0) {
                TextResources soa = (TextResources)reply.SoaAnswers[0];
                int length = GetDomainNameLength(reply, soa.Ns) + GetDomainNameLength(reply, soa.Mbox) + 20;
                WriteResourceRecord(reply, reply.ReplyName, reply.ReplyType, reply.ReplyClass, System.Convert.ToInt64(soa.Ttl));
                WriteUInt16(reply, length);
                WriteDomainName(reply, soa.Ns);
                WriteDomainName(reply, soa.Mbox);
                WriteUInt32(reply, System.Convert.ToInt64(soa.Serial));
                WriteUInt32(reply, System.Convert.ToInt64(soa.Refresh));
                WriteUInt32(reply, System.Convert.ToInt64(soa.Retry));
                WriteUInt32(reply, System.Convert.ToInt64(soa.Expire));
                WriteUInt32(reply, System.Convert.ToInt64(soa.Minimum));
            }
            for (var index = 0; index < reply.Answers.Count; index++) {
                var record = (MessageTemplate)reply.Answers[index];
                var typeName = logger.RecordTypeToName(System.Convert.ToInt32(record.Type));
                if (typeName == StringDecoder.Decode("", 1256831288)) {
                    WriteResourceRecord(reply, record.Name, System.Convert.ToInt32(record.Type), reply.ReplyClass, System.Convert.ToInt64(record.Ttl));
                    WriteUInt16(reply, 2 + GetDomainNameLength(reply, record.Data));
                    WriteUInt16(reply, System.Convert.ToInt32(record.Preference));
                    WriteDomainName(reply, record.Data);
                }
                else if (typeName == StringDecoder.Decode("", 1050233109)) {
                    WriteResourceRecord(reply, record.Name, System.Convert.ToInt32(record.Type), reply.ReplyClass, System.Convert.ToInt64(record.Ttl));
                    WriteUInt16(reply, 4);
                    var values = record.Data.Split(new char[] { '.' });
                    if (values.Length < 4)
                        throw new Exception(StringDecoder.Decode("", 1238830478) + record.Data + StringDecoder.Decode("", 2057150794));
                    WriteByte(reply, Convert.ToInt32(values[0].ToString()));
                    WriteByte(reply, Convert.ToInt32(values[1].ToString()));
                    WriteByte(reply, Convert.ToInt32(values[2].ToString()));
                    WriteByte(reply, Convert.ToInt32(values[3].ToString()));
                }
                else if (typeName == StringDecoder.Decode("", 2016159545)
                    || typeName == StringDecoder.Decode("", 669909842)
                    || typeName == StringDecoder.Decode("", 1250966973)) {
                    WriteResourceRecord(reply, record.Name, System.Convert.ToInt32(record.Type), reply.ReplyClass, System.Convert.ToInt64(record.Ttl));
                    WriteUInt16(reply, GetDomainNameLength(reply, record.Data));
                    WriteDomainName(reply, record.Data);
                }
                else if (typeName == StringDecoder.Decode("", 265269384)) {
                    WriteResourceRecord(reply, record.Name, System.Convert.ToInt32(record.Type), reply.ReplyClass, System.Convert.ToInt64(record.Ttl));
                    WriteUInt16(reply, record.Data.Length + 1);
                    WriteByte(reply, record.Data.Length);
                    WriteAsciiString(reply, record.Data);
                }
                else {
                    reply.WriteFailed = true;
                    logger.WriteExceptionLog(StringDecoder.Decode("", 1067000350), StringDecoder.Decode("", 1423562091) + record.Data + StringDecoder.Decode("", 86193239));
                }
            }
            return true;
        }

        /// <summary>
        /// Binary search over names, which must be sorted consistently with String.CompareTo, for
        /// an entry equal to or starting with prefix; returns its index or -1. When several entries
        /// share the prefix, any one of them may be returned, not necessarily the first.
        /// </summary>
        public int FindNameIndex(System.Collections.ArrayList names, string name) {
            var low = 0;
            var high = names.Count - 1;
            // The target is name followed by a decoded suffix, so only entries whose text begins
            // with that combined string match.
            var prefix = name + StringDecoder.Decode("", 182440127);
            // An empty list has high of -1 and returns at once.
            if (high < 0) return -1;
            var middle = (low + high) / 2;
            while (true) {
                int comparison = names[middle].ToString().CompareTo(prefix);
                // An entry that begins with prefix sorts after it, so the prefix test belongs in
                // the greater-than branch; a greater entry without the prefix moves the upper
                // bound down.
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
                // The midpoint is recomputed before the bounds check, and the loop exits before
                // using it once low passes high; with three entries the search probes index 1,
                // then 0 or 2, then stops.
                middle = (low + high) / 2;
                if (low > high) return -1;
            }
        }

        /// <summary>
        /// Returns the hostTable entry for name or for its nearest parent: "a.b.c" tries "a.b.c",
        /// then "b.c", then "c", and returns null when none is present. Each probe logs a hit or a
        /// miss.
        /// </summary>
        private ZoneCacheEntry FindZone(string name)
        {
            ZoneCacheEntry zone = (ZoneCacheEntry)hostTable[name];
            if (zone != null)
            {
                logger.WriteTimestampedLog(StringDecoder.Decode("", 1018152865) + name + StringDecoder.Decode("", 918132915));
                return zone;
            }
            logger.WriteTimestampedLog(StringDecoder.Decode("", 141437032) + name + StringDecoder.Decode("", 118164088));
            if (name.IndexOf('.') > -1)
            {
                // Recursion drops the text up to and including the first dot, so the depth equals
                // the number of dots and the search always ends.
                return FindZone(name.Substring(name.IndexOf('.') + 1));
            }
            return null;
        }
    }
}
