namespace BrataBex
{
	/// <summary>
	/// A stand-in for the hidden strings behind the obfuscated Decode(text, key) calls: they stay hidden,
	/// and every call returns the same fixed placeholder.
	/// </summary>
	public static class StringDecoder
	{
		/// <summary>
		/// Always returns "?", whatever text and key are.
		/// </summary>
		public static string Decode(string text, int key)
		{
			return "?";
		}
	}
}
