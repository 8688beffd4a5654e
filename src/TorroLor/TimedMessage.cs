namespace TorroLor
{
	/// <summary>
	/// A duration ready for localisation: key is the term (for example "MINUTES", or "JUST_NOW"
	/// with no count) and valueCount the number that picks the plural form.
	/// </summary>
	public struct TimedMessage
	{
		public readonly string key;
		public readonly long valueCount;

		public TimedMessage(string key, long valueCount)
		{
			this.key = key;
			this.valueCount = valueCount;
		}
	}
}
