/*
 * Draws one bathyscaphe characteristic as a bar and a number. Each concrete controller picks a
 * detail type for the bar level and a field for the value. SetupCharacteristic sizes the bar
 * against an optional comparison bathyscaphe, then writes the value and, when it differs, a signed
 * difference. Subclasses may override the formatting, the diff decision and the extra-value hook.
 */
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.ViewModel.Amounts;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.GameScene.Statistic
{
    /// <summary>
    /// The bar follows the engine detail level and the value is power; the two classes below do the
    /// same for the hold with capacity and the harvester with extraction speed.
    /// </summary>
    public class PowerStatController : CharacteristicStatController
    {
        protected override int GetFillLevel(BathyscapheInfo info)
        {
            return info.GetDetailLevel(DetailType.Engine);
        }

        protected override double GetKeyValue(BathyscapheInfo info)
        {
            return info.power;
        }
    }

    public class CapacityStatController : CharacteristicStatController
    {
        protected override int GetFillLevel(BathyscapheInfo info)
        {
            return info.GetDetailLevel(DetailType.Hold);
        }

        protected override double GetKeyValue(BathyscapheInfo info)
        {
            return info.capacity;
        }
    }

    public class ExtractionSpeedStatController : CharacteristicStatController
    {
        protected override int GetFillLevel(BathyscapheInfo info)
        {
            return info.GetDetailLevel(DetailType.Harvester);
        }

        protected override double GetKeyValue(BathyscapheInfo info)
        {
            return info.extractionSpeed;
        }
    }

    public abstract class CharacteristicStatController : MonoBehaviour
    {
        #region constant
        
        /// <summary>
        /// Bar width per detail level, plus a fixed base width that is added only to the main fill.
        /// </summary>
        [SerializeField] private float fillStep = 30;
        [SerializeField] private float addStep  = 2;

        #endregion
        
        
        #region editor
        
        [Header("Параметры полоски")]
        [SerializeField] private LayoutElement fill;
        [SerializeField] private LayoutElement extraFill;

        [Header("Цифры")]
        [SerializeField] private Text valueText;
        [SerializeField] private Text diffText;
        [SerializeField] private GameObject diffContainer;

        [SerializeField] private Text descriptionText;

        #endregion

        protected abstract int GetFillLevel(BathyscapheInfo info);
        protected abstract double GetKeyValue(BathyscapheInfo info);

        #region base
        
        /// <summary>
        /// A null current leaves the view unchanged. A null other means no comparison, so the extra
        /// bar is empty and the diff is hidden.
        /// </summary>
        public void SetupCharacteristic(BathyscapheInfo current, BathyscapheInfo other)
        {
            if (current == null) return;

            SetupFill(current, other);
            SetupValue(current, other);
        }

        protected virtual void SetupAdditionalValue(BathyscapheInfo current, BathyscapheInfo other) { }

        protected virtual string GetKeyValueString(BathyscapheInfo info)
        {
            return FormatKeyValue(GetKeyValue(info));
        }

        protected virtual string FormatKeyValue(double value)
        {
            return AmountUtils.ToPrettyString(value, false, "{0:0.}{1}", false);
        }

        /// <summary>
        /// No diff is shown for a null other, or for the same bathyscaphe id at the same detail
        /// level. Otherwise it shows whenever the key values differ.
        /// </summary>
        protected virtual bool IsNeedShowDiff(BathyscapheInfo current, BathyscapheInfo other)
        {
            if (other == null) return false;
            if (current.id == other.id && GetFillLevel(current) == GetFillLevel(other)) return false;
            return GetDiffValue(current, other) != 0;
        }

        protected double GetDiffValue(BathyscapheInfo current, BathyscapheInfo other)
        {
            var currentValue = GetKeyValue(current);
            var otherValue = GetKeyValue(other);

            var difference = currentValue - otherValue;
            return difference;
        }

        /// <summary>
        /// Positive differences get a leading plus; other values keep the output of ToPrettyString
        /// as is.
        /// </summary>
        protected virtual string GetDiffText(BathyscapheInfo current, BathyscapheInfo other)
        {
            var difference = GetDiffValue(current, other);
            var text = AmountUtils.ToPrettyString(difference, false, "{0:0.##}{1}", false);
            return (difference > 0 ? $"+{text}" : text);
        }

        #endregion

        /// <summary>
        /// The main fill shows the lower of the two levels and the extra fill the gap between them.
        /// With the default steps, current 3 and other 5 give widths of 30*3+2 = 92 and 60, and
        /// current 5 with other 3 gives the same widths. With no other, both levels are equal and
        /// the extra fill is zero.
        /// </summary>
        private void SetupFill(BathyscapheInfo current, BathyscapheInfo other)
        {
            var fillLevel = GetFillLevel(current);
            var diff = fillLevel - Mathf.Abs(GetFillLevel(other ?? current));
            if (diff > 0)
            {
                fillLevel -= diff;
            }
            else
            {
                diff = -diff;
            }
                

            fill.minWidth = fillStep * fillLevel + addStep;
            extraFill.minWidth = fillStep * diff;
        }

        /// <summary>
        /// SetupAdditionalValue runs after the main value text and before the diff decision.
        /// </summary>
        protected virtual void SetupValue(BathyscapheInfo current, BathyscapheInfo other)
        {
            valueText.text = GetKeyValueString(current);
            SetupAdditionalValue(current, other);
            if (IsNeedShowDiff(current, other))
            {
                diffText.text = GetDiffText(current, other);
                diffContainer.SetActive(true);
            }
            else
            {
                diffContainer.SetActive(false);
            }
        }
    }
}
