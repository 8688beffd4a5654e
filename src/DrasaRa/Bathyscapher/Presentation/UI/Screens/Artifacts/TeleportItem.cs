/*
 * One teleport offer slot, usable from either the artifacts screen or the teleport screen.
 * Assigning TeleportData shows or hides the slot and fills in the time label and the cost. A click
 * forwards the data to teleportScreen if it is set, otherwise to artifactsScreen.
 */
using System;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using DrasaRa.Bathyscapher.Presentation.UI.Teleport;
using I2.Loc;
using UnityEngine;
using DrasaRa.Common;
using UnityEngine.UI;
using UniRx;
using DrasaRa.Bathyscapher.Model.Gaming;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Artifacts
{
    public class TeleportItem : MonoBehaviour
    {
        [NonSerialized]public ArtifactsScreen artifactsScreen;
        /// <summary>
        /// When set, it takes priority over artifactsScreen on click.
        /// </summary>
        [NonSerialized]public TeleportScreen teleportScreen;

        [SerializeField] private Localize timeText;
        [SerializeField] private LocalizationParamsManager timeTextL10nParams;
        [SerializeField] private Views.Buttons.CurrencyButton button;

        private TeleportData teleportData;

        public TeleportData TeleportData
        {
            get
            {
                return teleportData;
            }
            set
            {
                teleportData = value;
                UpdateView();
            }
        }

        private void Awake()
        {
            button.OnClickAsObservable().Subscribe(OnClick);
        }

        private void OnClick(UniRx.Unit unit)
        {
            if (teleportScreen != null)
                teleportScreen.OnTeleportSelected(TeleportData);
            else
                artifactsScreen.OnTeleportSelected(TeleportData);
        }

        #region View
        private void UpdateView()
        {
            // Null data hides the whole GameObject; this is how unused slots disappear.
            if(TeleportData == null)
            {
                gameObject.SetActive(false);
                return;
            }
            gameObject.SetActive(true);

            // The time in seconds becomes a localization key plus a count: the count fills
            // parameter "0", the key becomes the term, and the text is shown in upper case.
            var message = TimeUtils.SecondsToTimedMessageWithPrefix(TeleportData.time);

            timeTextL10nParams.SetParameterValue("0", message.valueCount.ToString());
            timeText.SetTerm(message.key);
            timeText.PrimaryTermModifier = Localize.TermModification.ToUpper;
            button.Amount = TeleportData.cost;
        }
        #endregion
    }
}
