using System;
using System.Collections;

namespace BrataBex
{
	/// <summary>
	/// A zone (its SOA in Texts, its records) or a cached answer (records until Timestamp).
	/// </summary>
	public class ZoneCacheEntry
	{
		public TextResources Texts = new TextResources();
		public ArrayList Records = new ArrayList();
		public DateTime Timestamp = DateTime.MaxValue;
	}

	/// <summary>
	/// The SOA of a zone: Title its origin, Subtitle the primary server, Notes the mailbox,
	/// Body serial, Footer refresh, Prefix retry, Separator expire, Suffix minimum, Terminator TTL.
	/// </summary>
	public class TextResources
	{
		public string Caption = "";
		public string Title = "";
		public string Subtitle = "";
		public string Notes = "";
		public string Body = "";
		public string Footer = "";
		public string Prefix = "";
		public string Separator = "";
		public string Suffix = "";
		public string Terminator = "";
	}

	/// <summary>
	/// A record: Detail the owner name, Reason the type number, Source the data, Category the TTL.
	/// </summary>
	public class MessageTemplate
	{
		public string Detail = "";
		public string Reason = "";
		public string Source = "";
		public string Code = "";
		public string Category = "";
		public int Priority = 0;
	}

	public class ElapsedTracker
	{
		public long ElapsedTicks = 0;
		public int Attempts = 0;
		public int Limit = 0;
	}
}
