namespace DrasaRa.Bathyscapher.Model.Alerting
{
	/// <summary>
	/// What a redeemed bonus code gave: whole hard currency, and whether anything else came with
	/// it.
	/// </summary>
	public class BonusAlertContent
	{
		public readonly long hardCurrency;
		public readonly bool hasOtherContent;

		public BonusAlertContent(long hardCurrency, bool hasOtherContent)
		{
			this.hardCurrency = hardCurrency;
			this.hasOtherContent = hasOtherContent;
		}
	}
}
