/*
 * Carries a bonus code's hard-currency amount plus a flag for other content.
 */
namespace DrasaRa.Bathyscapher.Model.Codes
{
    public class BonusCodeInfo
    {
        public CurrencyAmount hardCurrency;
        public bool hasOtherContent;

    }
}
