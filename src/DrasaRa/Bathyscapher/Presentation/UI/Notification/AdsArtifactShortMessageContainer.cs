/*
 * Fills a short notification about the ad-unlocked artifact. The title is the localized title key
 * in upper case. The body is a localized format string whose {0} receives the remaining timer as
 * HH:MM:SS and whose {1} receives the artifact's base duration as a localized time phrase.
 */
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Artifacts;
using DrasaRa.Bathyscapher.Model.Messaging;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using DrasaRa.Common;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Notification
{
    public class AdsArtifactShortMessageContainer : BaseShortMessageContainer
    {
        [SerializeField]
        private Image progress;
        private ArtifactProcessor artifactProcessor;

        [Zenject.Inject]
        private void Inject(IGamingManager gamingManager)
        {
            artifactProcessor = gamingManager.State.ArtifactProcessor;
        }

        public override void SetData(ShortMessage message)
        {
            var artifact = artifactProcessor.AdsArtifact;

            title.text = LocalizationUtils.Instance.GetString(message.titleKey).ToUpperInvariant();
            
            // Each LocalizationUtils call returns its string before the next one reuses the shared
            // localizer, so the format arguments do not mix.
            messageText.text = string.Format(LocalizationUtils.Instance.GetString(message.textKey), TimeUtils.SecondsToHHMMSS(artifact.Timer), LocalizationUtils.Instance.GetTimeString(artifact.baseData.time));

            // The fill is the timer's share of maxTime, and Unity clamps Image.fillAmount to 0..1.
            progress.fillAmount = artifact.Timer / artifact.baseData.maxTime;
        }
    }
}
