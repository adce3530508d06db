/*
 * Resolves a query against the service's zone data and writes the result into the DnsServer
 * object: answer records, an Soa entry, and an Outcome of Answered, NotFound or Forward.
 * LookupRecords first finds the zone. With no zone it falls back to the shared hostTable cache.
 * With a zone it collects matching zone records, narrows several matches by name form,
 * failedServers, view and serverWeights, then copies the survivors into query.Answers.
 * DescribeRecord builds the log line for each record that is kept, dropped or returned. Every path
 * returns true, so callers read the result from query.Outcome.
 */
using System;
using System.Collections;
using System.ServiceProcess;

namespace BrataBex
{
	public partial class DnsService : System.ServiceProcess.ServiceBase
	{
		/// <summary>
		/// uType is compared as text with each record's Type through typeName, so zone records must
		/// store their type as that same number string.
		/// </summary>
		public bool LookupRecords(DnsServer query, int uType, string domainName)
		{
			string parentName = "";
			string zoneHost = "";
			string typeName = uType.ToString();

			//  Get the Domain Object
			ZoneCacheEntry domain = FindZone(domainName);
			// With no zone for the name, only hostTable is used, keyed by a decoded prefix, the
			// type, a decoded separator and the name; a miss or an expired entry sets Forward.
			if (domain == null)
			{
				ZoneCacheEntry cached = (ZoneCacheEntry)hostTable[string.Concat(new object[] { StringDecoder.Decode("", 277412950), uType, StringDecoder.Decode("", 1150594131), domainName })];
				logger.WriteTimestampedLog(string.Concat(new object[] { StringDecoder.Decode("", 125797965), uType, StringDecoder.Decode("", 406274033), domainName, StringDecoder.Decode("", 1583518675) }));
				if (cached == null)
				{
					logger.WriteTimestampedLog(string.Concat(new object[] { StringDecoder.Decode("", 517907548), uType, StringDecoder.Decode("", 1971901993), domainName, StringDecoder.Decode("", 788781061) }));
					query.Outcome = WorkerStage.Forward;
					return true;
				}

				logger.WriteTimestampedLog(string.Concat(new object[] { StringDecoder.Decode("", 1493511549), uType, StringDecoder.Decode("", 1791717570), domainName, StringDecoder.Decode("", 1520080388) }));
				// The expired entry is removed before forwarding, so the next lookup misses at
				// once instead of finding the stale entry again.
				if (cached.Expires < DateTime.Now)
				{
					hostTable.Remove(string.Concat(new object[] { StringDecoder.Decode("", 1381253268), uType, StringDecoder.Decode("", 1106759364), domainName }));
					logger.WriteTimestampedLog(string.Concat(new object[] { StringDecoder.Decode("", 283249381), uType, StringDecoder.Decode("", 483416695), domainName, StringDecoder.Decode("", 2002778737) }));
					query.Outcome = WorkerStage.Forward;
					return true;
				}

				// A live cache entry returns all of its records as stored, not renamed to the
				// queried name as zone records are below.
				for (int i = 0; i < cached.Records.Count; i++)
				{
					MessageTemplate cachedRecord = (MessageTemplate)cached.Records[i];
					query.Answers.Add(cachedRecord);
				}
				query.Outcome = WorkerStage.Answered;
				return true;
			}

			// Type 6 is answered from the zone's Soa alone, without scanning its records.
			if (uType == 6)
			{
				query.SoaAnswers.Add(domain.Soa);
				query.Outcome = WorkerStage.Answered;
				return true;
			}

			ArrayList DomainRecords = new ArrayList();

			// parentName is a decoded prefix plus the text after the first match of a decoded
			// marker, or the prefix plus the whole name when the marker is absent; zoneHost is a
			// prefix plus the zone origin with trailing dots trimmed.
			if (domainName.IndexOf(StringDecoder.Decode("", 97544573)) > -1)
			{
				parentName = StringDecoder.Decode("", 230816718) + domainName.Substring(domainName.IndexOf(StringDecoder.Decode("", 1348233800)) + 1);
			}
			else
			{
				parentName = StringDecoder.Decode("", 186036283) + domainName;
			}
			zoneHost = StringDecoder.Decode("", 732323684) + domain.Soa.Origin.TrimEnd(new char[] { '.' });

			#region DOMAIN RECORD LOOP
			for (int i = 0; i < domain.Records.Count; i++)
			{
				MessageTemplate r = (MessageTemplate)domain.Records[i];

				// A record matches when its name equals the queried name, that name with a decoded
				// prefix, zoneHost or parentName, and its type equals the requested one (or, for
				// type 1, a second decoded type); type 2 also matches two decoded types by
				// containment or equality, and type 255 takes every type under the exact name.
				bool matches =
					(r.Type == typeName && r.Name == domainName)
					|| (uType == 1 && r.Type == StringDecoder.Decode("", 688570289) && r.Name == domainName)
					|| (r.Type == typeName && r.Name == StringDecoder.Decode("", 303721889) + domainName)
					|| (uType == 1 && r.Type == StringDecoder.Decode("", 351027873) && r.Name == StringDecoder.Decode("", 1505446953) + domainName)
					|| (r.Type == typeName && r.Name == zoneHost)
					|| (uType == 1 && r.Type == StringDecoder.Decode("", 1684080345) && r.Name == zoneHost)
					|| (r.Type == typeName && r.Name == parentName)
					|| (uType == 1 && r.Type == StringDecoder.Decode("", 2114703160) && r.Name == parentName)
					|| (uType == 2 && r.Type == StringDecoder.Decode("", 1030177047) && domainName.IndexOf(StringDecoder.Decode("", 1727357150) + r.Name) > -1)
					|| (uType == 2 && r.Type == StringDecoder.Decode("", 144928959) && domainName == r.Name)
					|| (uType == 255 && r.Name == domainName);

				if (matches)
				{
					DomainRecords.Add(r);
					logger.WriteExceptionLog(DescribeRecord(r, new int[] { 1807857639, 2029697381, 1961756774, 1585603111, 620159001, 750673886, 1277726235 }));
				}
			}
			#endregion

			// With no zone match, the cache is checked again, but only its first record is used
			// and only when its type and name match exactly; otherwise the outcome is NotFound.
			if (DomainRecords.Count <= 0)
			{
				string key = string.Concat(new object[] { StringDecoder.Decode("", 1436693846), uType, StringDecoder.Decode("", 1188057806), domainName });
				ZoneCacheEntry cachedEntry = (ZoneCacheEntry)hostTable[key];
				if (cachedEntry != null)
				{
					if (cachedEntry.Expires < DateTime.Now)
					{
						hostTable.Remove(string.Concat(new object[] { StringDecoder.Decode("", 74752440), uType, StringDecoder.Decode("", 952688536), domainName }));
					}
					else
					{
						MessageTemplate first = (MessageTemplate)cachedEntry.Records[0];
						if (first.Type == typeName && first.Name == domainName)
						{
							query.Answers.Add(first);
							query.Outcome = WorkerStage.Answered;
							return true;
						}
					}
				}
				query.Outcome = WorkerStage.NotFound;
				return true;
			}

			// Narrowing runs only when several records matched and the type is not 255, which
			// returns every match.
			if (DomainRecords.Count > 1 && uType != 255)
			{
				bool hasPlain = false;
				// Every removal loop runs backwards so RemoveAt does not shift indices not yet
				// visited.
				for (int i = DomainRecords.Count - 1; i > -1; i--)
				{
					MessageTemplate r = (MessageTemplate)DomainRecords[i];
					if (r.Name.IndexOf(StringDecoder.Decode("", 1629335683)) < 0)
					{
						hasPlain = true;
						break;
					}
				}

				// If at least one name lacks the decoded marker, names containing it are dropped;
				// the Count > 1 guard keeps at least one record.
				if (hasPlain)
				{
					for (int i = DomainRecords.Count - 1; i > -1; i--)
					{
						MessageTemplate r = (MessageTemplate)DomainRecords[i];
						if (r.Name.IndexOf(StringDecoder.Decode("", 1941407105)) > -1 && DomainRecords.Count > 1)
						{
							logger.WriteExceptionLog(DescribeRecord(r, new int[] { 2139414249, 1803679560, 1650644493, 1215179712, 661260471, 544701744, 986057638 }));
							DomainRecords.RemoveAt(i);
						}
					}
				}

				// Records whose Data appears in failedServers are dropped, again never below one
				// record.
				if (failedServers.Count > 0)
				{
					for (int i = DomainRecords.Count - 1; i > -1; i--)
					{
						MessageTemplate r = (MessageTemplate)DomainRecords[i];
						if (failedServers.IndexOf(r.Data) > -1 && DomainRecords.Count > 1)
						{
							logger.WriteExceptionLog(DescribeRecord(r, new int[] { 851112049, 1557463930, 712043182, 1885162182, 581647467, 133425333, 1304176251 }));
							DomainRecords.RemoveAt(i);
						}
					}
				}

				// View -1 is resolved through ApplySubnetMapping before records are compared with
				// query.View.
				if (query.View == -1)
				{
					ApplySubnetMapping(query);
				}

				bool hasPreferred = false;
				bool hasDefault = false;
				for (int i = DomainRecords.Count - 1; i > -1; i--)
				{
					MessageTemplate r = (MessageTemplate)DomainRecords[i];
					if (r.View == query.View)
					{
						hasPreferred = true;
					}
					if (r.View == 0)
					{
						hasDefault = true;
					}
				}

				// Records of the query's own view win; without any, view 0 records are kept; with
				// neither, all remain. No count guard is needed because the kept view has at least
				// one record.
				if (hasPreferred)
				{
					for (int i = DomainRecords.Count - 1; i > -1; i--)
					{
						MessageTemplate r = (MessageTemplate)DomainRecords[i];
						if (r.View != query.View)
						{
							logger.WriteExceptionLog(DescribeRecord(r, new int[] { 1100086740, 209075355, 921451077, 1097393446, 81298442, 1938986706, 953277151 }));
							DomainRecords.RemoveAt(i);
						}
					}
				}
				else if (hasDefault)
				{
					for (int i = DomainRecords.Count - 1; i > -1; i--)
					{
						MessageTemplate r = (MessageTemplate)DomainRecords[i];
						if (r.View != 0)
						{
							logger.WriteExceptionLog(DescribeRecord(r, new int[] { 226900525, 406869799, 1906748633, 444577347, 332180675, 1311018485, 1620372027 }));
							DomainRecords.RemoveAt(i);
						}
					}
				}

				// Each record whose Data has a serverWeights entry gets a range of consecutive
				// integers. With weights 3 and 5 the ranges are 1–3 and 4–8, total 8; a pick of 5
				// keeps only the second record. Unweighted records keep range 0–0 and cannot be
				// chosen, since pick starts at 1. Only the first 99 records get ranges.
				if (DomainRecords.Count > 1 && serverWeights.Count > 0)
				{
					int total = 0;
					int[,] Ranges = new int[100, 2];
					for (int i = 0; i < DomainRecords.Count && i < 99; i++)
					{
						MessageTemplate r = (MessageTemplate)DomainRecords[i];
						string weight = (string)serverWeights[r.Data];
						if (weight != null)
						{
							Ranges[i, 0] = total + 1;
							total += Convert.ToInt32(weight);
							Ranges[i, 1] = total;
							logger.WriteExceptionLog(string.Concat(new object[] { StringDecoder.Decode("", 829868257), Ranges[i, 0], StringDecoder.Decode("", 482493747), Ranges[i, 1], StringDecoder.Decode("", 291916685) }));
						}
					}

					if (total > 0)
					{
						Random random = new Random();
						int pick = random.Next(1, total + 1);
						logger.WriteExceptionLog(string.Concat(StringDecoder.Decode("", 1449105210), pick, StringDecoder.Decode("", 503065427)));
						for (int i = 0; i < 99; i++)
						{
							if (pick >= Ranges[i, 0] && pick <= Ranges[i, 1])
							{
								MessageTemplate chosen = (MessageTemplate)DomainRecords[i];
								DomainRecords.Clear();
								DomainRecords.Add(chosen);
							}
						}
					}
				}
			}

			// Copies are added rather than the zone records, so renaming leaves zone data
			// unchanged; records are walked from the end and skipped once query.Answers holds 15
			// entries.
			for (int i = DomainRecords.Count - 1; i > -1; i--)
			{
				if (query.Answers.Count > 14)
				{
					continue;
				}

				MessageTemplate source = (MessageTemplate)DomainRecords[i];
				MessageTemplate answer = new MessageTemplate();
				// Type 2 answers keep the record's own name; other types are reported under the
				// queried name even when matched through zoneHost or parentName.
				if (uType == 2)
				{
					answer.Name = source.Name;
				}
				else
				{
					answer.Name = domainName;
				}
				answer.Data = source.Data;
				answer.Preference = source.Preference;
				answer.Ttl = source.Ttl;
				answer.Type = source.Type;
				answer.View = source.View;

				logger.WriteExceptionLog(DescribeRecord(answer, new int[] { 544788106, 259223298, 987921500, 267478979, 1792594030, 744320663, 1257758923 }));
				query.Answers.Add(answer);
			}

			query.Outcome = WorkerStage.Answered;
			return true;
		}

		/// <summary>
		/// Interleaves seven decoded labels from keys with the record's Name, View, Type,
		/// Preference, Ttl and Data, so keys must hold at least seven entries.
		/// </summary>
		private static string DescribeRecord(MessageTemplate record, int[] keys)
		{
			return string.Concat(new object[] {
				StringDecoder.Decode("", keys[0]), record.Name,
				StringDecoder.Decode("", keys[1]), record.View,
				StringDecoder.Decode("", keys[2]), record.Type,
				StringDecoder.Decode("", keys[3]), record.Preference,
				StringDecoder.Decode("", keys[4]), record.Ttl,
				StringDecoder.Decode("", keys[5]), record.Data,
				StringDecoder.Decode("", keys[6]) });
		}
	}
}
