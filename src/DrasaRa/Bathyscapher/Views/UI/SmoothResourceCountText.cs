/*
 * Gives SmoothCountText each ResourceAmount as a double, read from its value field, as
 * SmoothCurrencyCountText does.
 */
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;

namespace DrasaRa.Bathyscapher.Views.UI
{
    public class SmoothResourceCountText : SmoothCountText<ResourceAmount>
    {
        protected override double ToDouble(ResourceAmount value)
        {
            return value.value;
        }
    }
}
