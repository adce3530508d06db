using System;
using System.Collections;

namespace BrataBex
{
	/// <summary>
	/// A zone (its SOA, its records) or a cached answer (records until Expires).
	/// </summary>
	public class ZoneCacheEntry
	{
		public TextResources Soa = new TextResources();
		public ArrayList Records = new ArrayList();
		/// <summary>
		/// MaxValue means the entry never expires unless a caller sets a time.
		/// </summary>
		public DateTime Expires = DateTime.MaxValue;
	}

	/// <summary>
	/// The SOA of a zone, by the columns of the soa table.
	/// </summary>
	public class TextResources
	{
		/// <summary>
		/// Every column defaults to an empty string, never null.
		/// </summary>
		public string Id = "";
		public string Origin = "";
		public string Ns = "";
		public string Mbox = "";
		public string Serial = "";
		public string Refresh = "";
		public string Retry = "";
		public string Expire = "";
		public string Minimum = "";
		public string Ttl = "";
	}

	/// <summary>
	/// A record: Type is the type number; View the subnet view it is answered in (0: every view).
	/// </summary>
	public class MessageTemplate
	{
		public string Name = "";
		public string Type = "";
		public string Data = "";
		public string Preference = "";
		public string Ttl = "";
		public int View = 0;
	}

	/// <summary>
	/// A subnet: its network address and mask length as numbers, and the view of its clients.
	/// </summary>
	public class ElapsedTracker
	{
		public long Network = 0;
		public int MaskBits = 0;
		public int View = 0;
	}
}
