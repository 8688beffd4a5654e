using TorroLor;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Chest
{
    /// <summary>
    /// One line of the chest's possible rewards: the localised reward name and its amount.
    /// </summary>
    public class RewardInfoController : MonoBehaviour
    {
        [SerializeField] private Localize title;
        [SerializeField] private Text value;

        public void SetText(string termKey, string valueText)
        {
            title.SetTerm(termKey);
            value.text = valueText;
        }

        /// <summary>
        /// A duration is written with its localised unit, e.g. "5 MINUTES".
        /// </summary>
        public void SetText(string termKey, TimedMessage time)
        {
            SetText(termKey, LocalizationUtils.Instance.GetPlural(time.key, time.valueCount.ToString()));
        }
    }
}
