/*
 * Loads DNS zones and their records from a database into an in-memory host table, and parses and
 * answers incoming DNS query packets. SyncRecords reads every zone row, uses IsValidEntry to drop
 * zones outside their validity dates, and caches each zone's SOA fields with its records under the
 * zone origin. For a query, AnswerQuery first calls ClassifyQuery to decode and vet the header and
 * question, then looks up records, follows some answers with further lookups, and writes and sends
 * the reply. ReadDnsName decodes RFC 1035 compressed names, and WriteQuery builds a
 * single-question message into the send buffer.
 */
using System;
using System.Data;
using System.ServiceProcess;
using System.Text;

namespace BrataBex
{
	/// <summary>
	/// The main servce component
	/// </summary>
	public partial class DnsService : ServiceBase
	{
        /// <summary>
        /// Each of the three checks is its own try block, so an exception in one check skips only
        /// that check and lets the others still run; the method returns false only when a check
        /// positively fails. For example, valid_from of tomorrow returns false, while a valid_from
        /// that cannot be parsed is ignored and the record is kept.
        /// </summary>
        public bool IsValidEntry(object zone_valid, object valid_from, object valid_until)
        {
            // inverted to keep nesting to a minimum for the indentation sake
            // logic is: is a (yes/not) valid record
            // return false to *exclude* the record by the calling method

            //**These are the dates we care about because the value "0000-00-00 00:00:00" is a valid date and null means "*forever"
            try
            {
            // A zone passes only when this value is null, empty or the zero date text; any other
            // value, even a past date, excludes it.
            if (!(zone_valid == null || zone_valid.ToString() == "" || zone_valid.ToString() == "0000-00-00 00:00:00")) 
                return false;
            }
            catch (Exception)
            {
                // trapped exception if the datetime is null.. It doesnt mean its NOT valid.
            }
            try
            {
            // records whose start date lies in the future are filtered
            if (!(valid_from == null || valid_from.ToString() == "" || Convert.ToDateTime(valid_from) <= DateTime.Now)) 
                return false;
            }
            catch (Exception)
            {
                // dud dates are always *included*
            }
            try
            {
            // A valid_until earlier than now excludes the record; a null or empty value means no
            // end date.
            if (!(valid_until == null) && valid_until.ToString() != "")
                {
                string s = valid_until.ToString();
                DateTime dt ;
                if (s != "" && (dt = Convert.ToDateTime(valid_until) ) < DateTime.Now)
                    return false;

                }
            }
            catch (Exception)
            {
                // null or dud dates are always *included*
            }
            // exclude nothing, include everything!
            return true;
        }

		/// <summary>
		/// Errors in a single zone are logged with its row index and the loop moves on to the next
		/// zone; only errors outside the loop, such as a failed zone query, end the whole sync.
		/// </summary>
		public void SyncRecords(bool forceReload)
		{
            try
            {
                string query = "";
                logger.WriteActivityLog(StringDecoder.Decode("", 1650730144));

                if (forceReload)
                {
                    query = StringDecoder.Decode("", 866207865);
                    logger.ExecuteOleDbCommand(query);
                }

                query = StringDecoder.Decode("", 180370416);
                DataTable zones = logger.GetDataTable(query);

                // Counts records across all zones, not per zone, so the limit caps the total
                // number of records loaded in one sync.
                int recordCount = 0;
                for (int zoneIndex = 0; zoneIndex < zones.Rows.Count; zoneIndex++)
                {
                    try
                    {
                        // The limit is checked before each zone, so the zone that crosses it is
                        // still loaded in full and the sync stops at the next zone.
                        if (recordCount > retryLimit)
                        {
                            logger.WriteActivityLog(string.Concat(StringDecoder.Decode("", 777484351), retryLimit, StringDecoder.Decode("", 1963739263)));
                            return;
                        }

                        ZoneCacheEntry entry = new ZoneCacheEntry();
                        // Origins are lowercased with the trailing dot removed so they match the
                        // keys used for cache removal and insertion below.
                        string origin = zones.Rows[zoneIndex][StringDecoder.Decode("", 582149198)].ToString().ToLower().TrimEnd('.');
                        if (Idn == StringDecoder.Decode("", 391906872)) origin = Punycode.ToAscii(origin);

                        if (zones.Columns.IndexOf(StringDecoder.Decode("", 1865355257)) > -1 &&
                            !IsValidEntry(zones.Rows[zoneIndex][StringDecoder.Decode("", 1883287147)],
                                          zones.Rows[zoneIndex][StringDecoder.Decode("", 1916818760)],
                                          zones.Rows[zoneIndex][StringDecoder.Decode("", 1012954029)]))
                        {
                            // A zone that fails its date checks is also removed from the cache, so
                            // a reload drops a zone that was valid earlier.
                            hostTable.Remove(origin);
                            continue; /* next zone, pls */
                        }

                        string zoneKey = zones.Rows[zoneIndex][StringDecoder.Decode("", 1279781121)].ToString().ToLower();
                        entry.Soa.Id = zones.Rows[zoneIndex][StringDecoder.Decode("", 1816728186)].ToString();
                        entry.Soa.Origin = origin;
                        entry.Soa.Ns = zones.Rows[zoneIndex][StringDecoder.Decode("", 792180315)].ToString().TrimEnd('.');
                        entry.Soa.Mbox = zones.Rows[zoneIndex][StringDecoder.Decode("", 952401104)].ToString().TrimEnd('.');
                        entry.Soa.Serial = zones.Rows[zoneIndex][StringDecoder.Decode("", 1057583310)].ToString();
                        entry.Soa.Refresh = zones.Rows[zoneIndex]["refresh"].ToString();
                        entry.Soa.Retry = zones.Rows[zoneIndex][StringDecoder.Decode("", 695084120)].ToString();
                        entry.Soa.Expire = zones.Rows[zoneIndex][StringDecoder.Decode("", 893120894)].ToString();
                        entry.Soa.Minimum = zones.Rows[zoneIndex][StringDecoder.Decode("", 1664765961)].ToString();
                        entry.Soa.Ttl = zones.Rows[zoneIndex][StringDecoder.Decode("", 1097083056)].ToString();

                        // Single quotes in the zone key are doubled so the value stays inside its
                        // SQL string literal.
                        query = StringDecoder.Decode("", 1333060555) + zoneKey.Replace("'", "''") + StringDecoder.Decode("", 1410641494);
                        DataTable records = logger.GetDataTable(query);

                        for (int recordIndex = 0; recordIndex < records.Rows.Count; recordIndex++)
                        {
                            MessageTemplate record = new MessageTemplate();

                            // The record's host part is joined to the origin; trimming the leading
                            // dot handles an empty host part, which would otherwise leave the
                            // joined name starting with a dot.
                            string name = (records.Rows[recordIndex][StringDecoder.Decode("", 1746433714)].ToString() + StringDecoder.Decode("", 188429887) + origin).ToLower().TrimEnd('.');
                            name = name.TrimStart('.').Replace(StringDecoder.Decode("", 479181844), StringDecoder.Decode("", 1422294681));
                            if (Idn == StringDecoder.Decode("", 170659911)) name = Punycode.ToAscii(name);

                            record.Name = name;
                            record.Type = logger.NameToRecordType(records.Rows[recordIndex][StringDecoder.Decode("", 1399403264)].ToString()).ToString();
                            record.Data = records.Rows[recordIndex][StringDecoder.Decode("", 923953233)].ToString().TrimEnd('.');
                            record.Preference = records.Rows[recordIndex][StringDecoder.Decode("", 1284551473)].ToString();
                            record.Ttl = records.Rows[recordIndex][StringDecoder.Decode("", 1206659179)].ToString();

                            // The view is parsed only when the column is non-empty; an empty value
                            // leaves record.View at its default.
                            if (records.Rows[recordIndex][StringDecoder.Decode("", 826886195)] != null &&
                                records.Rows[recordIndex][StringDecoder.Decode("", 204265130)].ToString() != "")
                                record.View = Convert.ToInt32(records.Rows[recordIndex][StringDecoder.Decode("", 1251289347)].ToString());

                            entry.Records.Add(record);
                            recordCount++;
                        }

                        // Removing first means Add replaces any entry already cached under this
                        // origin instead of clashing with it.
                        hostTable.Remove(entry.Soa.Origin);
                        hostTable.Add(entry.Soa.Origin, entry);

                        // Only the first 20 zones are logged individually, which keeps the
                        // activity log short for large zone sets.
                        if (zoneIndex < 20)
                            logger.WriteActivityLog(StringDecoder.Decode("", 1242727702) + entry.Soa.Origin + StringDecoder.Decode("", 2000579132));

                        logger.ExecuteOleDbCommand(StringDecoder.Decode("", 1094268476) + entry.Soa.Id.Replace("'", "''"));
                    }
                    catch (Exception e)
                    {
                        logger.WriteActivityLog(StringDecoder.Decode("", 2004436530) + zoneIndex.ToString() + StringDecoder.Decode("", 2003702677) + e.Message);
                    }
                }

                logger.WriteActivityLog(string.Concat(StringDecoder.Decode("", 1797045665), zones.Rows.Count, StringDecoder.Decode("", 2146145041)));
            }
            catch (Exception e)
            {
                logger.WriteActivityLog(StringDecoder.Decode("", 355174231) + e.Message);
            }
		}

		/* RFC 1035: Section 4.1.4 - Message Compression (Name part only) */

		private int ReadDnsName(byte[] packet, int offset, int end, out string name) 
		{
            Encoding ascii = Encoding.ASCII;
			name = "";
            string pointedName = "";
            int start = offset;

            int length = packet[offset] & 0xFF;
            offset++;
			while (length != 0) 
            {
                // Reading stops once the offset passes 1024, and the offset is returned as is,
                // with the name read so far.
                if (offset > 1024)
                    return offset;

				// Both top bits set marks a compression pointer; its low 14 bits are an offset
				// into the packet. For example, bytes 0xC0 0x0C give pointer 12.
				if ((length & 0xC0) == 0xC0) 
                {
                    if (offset >= end)
                        return -1;

                    // The pointer consumes two bytes: the low 6 bits of the length byte are the
                    // high part and the next byte is the low part.
                    int pointer = ((length & 0x3f) << 8) | (packet[offset] & 0xFF);
					offset++;
                    // a pointer may only refer to a name that starts earlier in the message
                    if (pointer >= start)
                        return -1;
                    // Pointers must point strictly earlier, so each recursive call starts at a
                    // lower offset and a chain of pointers cannot loop.
                    if (ReadDnsName(packet, pointer, end, out pointedName) < 0)
                        return -1;
                    name += pointedName;
					// After a pointer the name is complete, so the returned offset is just past
					// the two pointer bytes, not past the name it refers to.
					return offset;
				}

                // Each label must lie wholly before end, and the following length byte must lie
                // before end too; otherwise -1 marks the name as malformed.
                if (offset + length > end)
                    return -1;

                name += ascii.GetString(packet, offset, length);
                offset += length;

                if (offset >= end)
                    return -1;

                length = packet[offset] & 0xFF;
                offset++;
                // A separator is added only between labels, so the finished name has no trailing
                // separator.
                if (length != 0)
                    name += StringDecoder.Decode("", 822277460);
            }

            // On success the returned offset is just past the terminating zero byte.
            return offset;
		}

		/// <summary>
		/// Returning true without a reply means the query was classified but not answered here;
		/// false means lookups ran but the outcome was not Answered.
		/// </summary>
		public bool AnswerQuery(DnsServer query)
		{
            ClassifyQuery(query);

            if (query.Outcome != WorkerStage.NoError)
                return true;

            bool answered = LookupRecords(query, query.Question.Type, query.Question.Name);
            // When the question's own type finds nothing, an NS lookup (type 2) for the same name
            // is tried before giving up.
            if (query.SoaAnswers.Count < 1 && query.Answers.Count < 1)
            {
                LookupRecords(query, 2, query.Question.Name);
                if (query.SoaAnswers.Count < 1 && query.Answers.Count < 1)
                    return answered;
            }

            if (query.Outcome != WorkerStage.Answered)
                return false;

            // Follow-up lookups run only when there are one or two answers, and only the first two
            // answers are inspected.
            if (query.Answers.Count > 0 && query.Answers.Count < 3)
            {
                MessageTemplate first = (MessageTemplate)query.Answers[0];
                // When the first answer's type matches this string and the question is not for
                // CNAME (5) or SOA (6), the question type is looked up again for the answer's data
                // target.
                if (first.Type == StringDecoder.Decode("", 44035367) &&
                    query.Question.Type != 5 && query.Question.Type != 6)
                    LookupRecords(query, query.Question.Type, first.Data);

                // For NS questions, address (type 1) lookups for the first two answers' data add
                // the name servers' addresses.
                if (query.Question.Type == 2 && first.Type != StringDecoder.Decode("", 626455859))
                    LookupRecords(query, 1, first.Data);

                if (query.Answers.Count > 1)
                {
                    MessageTemplate second = (MessageTemplate)query.Answers[1];
                    if (query.Question.Type == 2 && second.Type != StringDecoder.Decode("", 835002947))
                        LookupRecords(query, 1, second.Data);
                }
            }

            query.Outcome = WorkerStage.Answered;
            WriteResponse(query);
            SendResponse(query);
			return true;
		}

		/* Probe various fields contained in the packet header */

		public bool ClassifyQuery(DnsServer query)
		{
            // Messages over 512 bytes, the RFC 1035 UDP size limit, are refused before any field
            // is read.
            if (query.RecvBuffer.Length > 512)
			{
                logger.WriteExceptionLog(string.Concat(StringDecoder.Decode("", 2131903234), query.RecvBuffer.Length, StringDecoder.Decode("", 107574509)));
                query.Outcome = WorkerStage.Refused;
                return true;
			}

            // The header fields are read in wire order (ID, flags, then the four section counts),
            // so these calls must stay in this order.
            query.Id = ReadUInt16(query);
            query.Flags = ReadUInt16(query);
            query.QuestionCount = ReadUInt16(query);
            query.AnswerCount = ReadUInt16(query);
            query.AuthorityCount = ReadUInt16(query);
            query.AdditionalCount = ReadUInt16(query);

            query.Question.Name = ReadDomainName(query).ToLower();
            query.Question.Type = ReadUInt16(query);
            query.Question.Class = ReadUInt16(query);

            // The question is copied into the reply fields, which WriteQuery later reuses for the
            // class.
            query.ReplyName = query.Question.Name;
            query.ReplyType = query.Question.Type;
            query.ReplyClass = query.Question.Class;
            query.Outcome = WorkerStage.NoError;

            // A name shorter than three characters is marked NotImplemented rather than refused.
            if (query.Question.Name.Length < 3)
            {
                query.Outcome = WorkerStage.NotImplemented;
                return true;
            }

            int type = query.Question.Type;
            // Allowed types are A, NS, CNAME, SOA, PTR, MX, TXT, AAAA and ANY (1, 2, 5, 6, 12, 15,
            // 16, 28, 255); any other type is refused.
            if (type != 1 && type != 2 && type != 5 && type != 6 && type != 12 &&
                type != 15 && type != 16 && type != 28 && type != 255)
            {
                query.Outcome = WorkerStage.Refused;
                return true;
            }

            if (query.QuestionCount != 1)
            {
                query.Outcome = WorkerStage.NotImplemented;
                return true;
            }

            // A query that already carries answers is marked NotImplemented.
            if (query.AnswerCount > 0)
            {
                query.Outcome = WorkerStage.NotImplemented;
                return true;
            }

            query.Outcome = WorkerStage.NoError;
			// The method always returns true; callers read the result from query.Outcome.
			return true;
		}

		public bool WriteQuery(DnsServer query, string name, int type)
		{
            // The buffer is cleared in full before writing, so no bytes from an earlier, longer
            // message remain past the new end.
            query.WritePosition = 0;
            for (int i = 0; i < query.SendBuffer.Length; i++)
                query.SendBuffer[i] = 0;

            // The header reuses the incoming ID and flags, declares one question and zero answer,
            // authority and additional records.
            WriteUInt16(query, query.Id);
            WriteUInt16(query, query.Flags);
            WriteUInt16(query, 1);
            WriteUInt16(query, 0);
            WriteUInt16(query, 0);
            WriteUInt16(query, 0);
            WriteDomainName(query, name);
            WriteUInt16(query, type);
            // The class comes from ReplyClass, which ClassifyQuery copies from the incoming
            // question.
            WriteUInt16(query, query.ReplyClass);
			return true;
		}
	}
}
