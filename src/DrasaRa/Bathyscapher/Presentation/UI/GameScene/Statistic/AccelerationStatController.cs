/*
 * Fills in the booster row of a bathyscaphe stats panel by overriding hooks of its base stat
 * controller. The slider shows the current accelerator level and the fill level comes from the
 * booster detail. The key text shows the multiplier, and the work time is set as a localized term
 * with its count before the base setup runs.
 */
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.GameScene.Statistic
{
    public class AccelerationStatController: CharacteristicStatController
    {
        [SerializeField] Slider levelSlider;
        [SerializeField] Localize parameterTimeText;
        [SerializeField] LocalizationParamsManager parameterTimeTextL10nParams;

        protected override double GetKeyValue(BathyscapheInfo info)
        {
            return 0.0;
        }

        protected override void SetupAdditionalValue(BathyscapheInfo current, BathyscapheInfo other)
        {
            int curLevel = 0;
            // A null current info leaves the slider at 0.
            if (current != null)
                curLevel = current.accelerator.Level;
            levelSlider.value = curLevel;
        }

        protected override int GetFillLevel(BathyscapheInfo info)
        {
            return info.GetDetailLevel(DetailType.Booster);
        }

        protected override bool IsNeedShowDiff(BathyscapheInfo current, BathyscapheInfo other)
        {
            return false;
        }

        protected override string GetKeyValueString(BathyscapheInfo info)
        {
            // The multiplier is cast to int, dropping any fraction, so 2.5 becomes "×2, ".
            int multiplier = (int)info.accelerator.Multiplier;
            return $"×{multiplier}, ";
        }

        protected override void SetupValue(BathyscapheInfo current, BathyscapheInfo other)
        {
            float time = current.accelerator.WorkTime;

            // The helper returns a localization key and a count. The count fills the VALUE
            // parameter, and the key becomes the term, shown lower-cased.
            var timeMessage = DrasaRa.Common.TimeUtils.SecondsToSecondsTimedMessage(time);
            parameterTimeTextL10nParams.SetParameterValue("VALUE", timeMessage.valueCount.ToString(), true);
            parameterTimeText.PrimaryTermModifier = Localize.TermModification.ToLower;
            parameterTimeText.SetTerm(timeMessage.key);

            base.SetupValue(current, other);
        }
    }
}
