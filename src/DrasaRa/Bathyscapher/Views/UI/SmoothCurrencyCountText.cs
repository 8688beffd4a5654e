/*
 * Gives SmoothCountText each CurrencyAmount as a double, read from the amount's value field.
 */
using DrasaRa.Bathyscapher.Model;

namespace DrasaRa.Bathyscapher.Views.UI
{
    public class SmoothCurrencyCountText : SmoothCountText<CurrencyAmount>
    {
        protected override double ToDouble(CurrencyAmount value)
        {
            return value.value;
        }
    }
}
