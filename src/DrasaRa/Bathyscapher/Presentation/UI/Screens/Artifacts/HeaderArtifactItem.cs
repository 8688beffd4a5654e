/*
 * Featured artifact row shown above the list; the screen picks its artifact by matching the
 * serialized headerArtifactId. Both buttons request activation through ads. While the processor
 * reports that ads artifacts cannot be used, a lock panel shows the distance still to travel. That
 * panel is refreshed on every journey meter change until the distance reaches zero, and then the
 * row switches to its unlocked view. SetTime also fills a progress image from the timer.
 */
using System;
using TorroLor;
using DrasaRa.Bathyscapher.Model;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Artifacts;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using DrasaRa.Bathyscapher.ViewModel.UI;
using I2.Loc;
using UnityEngine;
using UniRx;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Artifacts
{
    public class HeaderArtifactItem : ArtifactItem
    {
        [SerializeField] private int headerArtifactId;
        [SerializeField] private Views.Buttons.TextButton button;
        [SerializeField] private Views.Buttons.TextButton extendButton;
        [SerializeField] private Text time;
        [SerializeField] private GameObject lockRoot;
        [SerializeField] private GameObject unlockRoot;
        [SerializeField] private Localize distanceLock;
        [SerializeField] private LocalizationParamsManager distanceLockParams;
        [SerializeField] private string milesKey;
        [SerializeField] private GameObject pointer;
        [SerializeField] private Image progress;

        /// <summary>
        /// Its setter redraws the row, and Awake reads it, so it must be assigned before Awake.
        /// </summary>
        private ArtifactProcessor _processor;
        private Journey journey;
        private GameConfiguration gameConfiguration;
        private IDisposable metersSub;

        public int HeaderArtifactId => headerArtifactId;
        public ArtifactProcessor Processor
        {
            get { return _processor; }
            set
            {
                _processor = value;
                UpdateView();
            }
        }

        [Inject]
        void Inject(IGamingManager gamingManager, GameConfiguration gameConfiguration)
        {
            journey = gamingManager.State.Journey;
            this.gameConfiguration = gameConfiguration;
        }

        private void Awake()
        {
            button.OnClickAsObservable()
                .Subscribe(OnClick)
                .AddTo(this);

            extendButton.OnClickAsObservable()
                .Subscribe(OnClick)
                .AddTo(this);

            if (!Processor.CanUseAdsArtifacts)
            {
                // Subscribed only while locked; the subscription is dropped once the distance is
                // reached.
                metersSub = journey.OnMetersChanged.Subscribe(OnMetersChanged);
                // Called once right away, so the lock text is correct before the first meter
                // change.
                OnMetersChanged(journey.Meters);
            }
            lockRoot.SetActive(!Processor.CanUseAdsArtifacts);
            unlockRoot.SetActive(Processor.CanUseAdsArtifacts);
            pointer.SetActive(Processor.CanUseAdsArtifacts);
        }

        private void OnDestroy()
        {
            metersSub.SafeUnsubscribe();
        }

        #region View
        protected override void UpdateView()
        {
            base.UpdateView();
            if(Artifact != null)
            {
                nameText.text = ArtifactsLocalizator.GetDescription(Artifact, effectsFactory, resourceFactory).ToUpperInvariant();
                
            }
        }

        private void OnMetersChanged(PFloat meters)
        {
            // Remaining meters are the unlock threshold (kilometers × 1000 + meters) minus the
            // distance travelled, computed the same way from the journey. For example, a threshold
            // of 2 km 500 m and a journey of 1 km 200 m leave 1300 m, shown as "1.3". The meters
            // argument is ignored; the journey is read directly.
            float distanceRemains = gameConfiguration.data.adsArtifactOpenKm * 1000L + gameConfiguration.data.adsArtifactOpenMeters - (journey.Kilometers * 1000L + journey.Meters);
            float distanceRemainsKM = distanceRemains / 1000.0f;
            // Anything up to one meter, including a negative remainder, is shown as the fixed text
            // "< 0.001".
            if (distanceRemainsKM > 0.001)
                distanceLockParams.SetParameterValue("VALUE", distanceRemainsKM.ToString("0.###"));
            else
                distanceLockParams.SetParameterValue("VALUE", "< 0.001", true);
            distanceLock.SetTerm(milesKey);

            // Reaching the threshold unsubscribes and swaps the panels, so this runs at most once
            // per row.
            if (distanceRemains <= 0)
            {
                metersSub.SafeUnsubscribe();
                lockRoot.SetActive(false);
                pointer.SetActive(true);
                unlockRoot.SetActive(true);
            }
        }

        protected override void SetTime(string time)
        {
            this.time.text = time;
            // Fill fraction is Timer divided by baseData.maxTime.
            progress.fillAmount = Artifact.Timer/Artifact.baseData.maxTime;
        }
        #endregion

        private void OnClick(UniRx.Unit unit)
        {
            // Both buttons land here; the screen closes itself if the ads activation succeeds.
            screen.ActivateByAdsRequest(this);
        }
    }
}
