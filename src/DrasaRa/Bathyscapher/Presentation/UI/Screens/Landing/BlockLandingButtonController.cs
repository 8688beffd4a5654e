/*
 * Shows a landing button as locked or unlocked depending on the player's progress. If it starts
 * locked, the view is refreshed every second. Artifacts and Clan unlock once the journey distance
 * reaches a configured kilometer-and-meter threshold. Map unlocks once the current meta level's
 * location id reaches the configured location. While locked, the hint text shows the required
 * distance or location name. The button's clickability and the name color follow the same test.
 */
namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Landing
{
    using System.Collections.Generic;

    using DrasaRa.Bathyscapher.Model.Core.Configuration;
    using DrasaRa.Bathyscapher.Model.Gaming;
    using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
    using DrasaRa.Bathyscapher.Presentation.UI.Localization;

    using UniRx;

    using UnityEngine;
    using UnityEngine.UI;

    using Zenject;

    public class BlockLandingButtonController : MonoBehaviour
    {
        public enum ScreenType
        {
            Map,
            Clan,
            Artifacts
        }

        private const string locationFormat = "\"{0}\"";

        [SerializeField]
        private ScreenType screen;

        [SerializeField]
        private List<GameObject> lockObjects;

        [SerializeField]
        private List<GameObject> unlockObjects;

        [SerializeField]
        private Text nameText;

        [SerializeField]
        private Color colorNameTextLock;

        [SerializeField]
        private Color colorNameTextUnlock;

        [SerializeField]
        private Text text;

        [SerializeField]
        private I2.Loc.LocalizationParamsManager textParams;

        [SerializeField]
        private I2.Loc.Localize textLoc;

        [SerializeField]
        private Button button;

        [SerializeField]
        private string milesKey;

        private OpeningOfScreensData data;
        private GlobalDiscreteTimer timer;
        private Journey journey;

        [Inject]
        private void Inject(GameConfiguration gameConfiguration, GlobalDiscreteTimer timer, IGamingManager gamingManager)
        {
            this.data = gameConfiguration.data.openingOfScreens;
            this.timer = timer;
            this.journey = gamingManager.State.Journey;
        }

        private void Awake()
        {
            // Subscribes to the per-second tick only if the button is locked at wake; one already
            // unlocked needs no refresh. The direct call below sets the first view without waiting
            // for a tick.
            if (this.IsLock())
            {
                this.timer.OnSecondPassed.Subscribe(_ => this.OnSecondPassed()).AddTo(this);
            }
            this.OnSecondPassed();
        }

        private void OnSecondPassed()
        {
            foreach (var go in this.lockObjects)
            {
                go.SetActive(this.IsLock());
            }

            foreach (var go in this.unlockObjects)
            {
                go.SetActive(!this.IsLock());
            }

            if (this.IsLock())
            {
                switch (this.screen)
                {
                    case ScreenType.Artifacts:
                        // Shows the required distance in kilometers with up to three decimals. For
                        // example, artifactsKm 2 and artifactsM 500 give 2 + 0.5 = 2.5, displayed
                        // as 2.5.
                        this.textParams.SetParameterValue("VALUE", string.Format("{0:0.###}", (this.data.artifactsM / 1000.0f) + this.data.artifactsKm), false);
                        this.textLoc.SetTerm(this.milesKey);
                        break;
                    case ScreenType.Clan:
                        this.textParams.SetParameterValue("VALUE", string.Format("{0:0.###}", this.data.clanKm + (this.data.clanM / 1000.0f)), false);
                        this.textLoc.SetTerm(this.milesKey);
                        break;
                    case ScreenType.Map:
                        // The Map hint is the localized location name, upper-cased and wrapped in
                        // quotes by locationFormat.
                        this.text.text = string.Format(locationFormat, LocalizationUtils.Instance.GetString(Location.GetLocationNameById(this.data.mapLocation)).ToUpperInvariant());
                        break;
                    default:
                        break;
                }
            }

            // Disabling the Button component blocks clicks while locked.
            this.button.enabled = !this.IsLock();
            this.nameText.color = this.IsLock() ? this.colorNameTextLock : this.colorNameTextUnlock;
        }

        private bool IsLock()
        {
            bool isLock = false;

            switch (this.screen)
            {
                case ScreenType.Artifacts:
                    isLock = !this.DistancePassed(this.data.artifactsKm, this.data.artifactsM);
                    break;
                case ScreenType.Clan:
                    isLock = !this.DistancePassed(this.data.clanKm, this.data.clanM);
                    break;
                case ScreenType.Map:
                    // Stays locked while the configured location id is greater than the current
                    // one, so arriving at that location unlocks it.
                    isLock = this.data.mapLocation > this.journey.LevelProcessor.MetaLevel.LocationId;
                    break;
            }

            return isLock;
        }

        /// <summary>
        /// Compares kilometers first and looks at meters only on a tie. With a threshold of 3 km
        /// 200 m, 4 km 0 m passes, 2 km 900 m fails, and at exactly 3 km at least 200 m is needed.
        /// </summary>
        private bool DistancePassed(long km, float m)
        {
            if (this.journey.Kilometers > km)
            {
                return true;
            }
            else if (this.journey.Kilometers < km)
            {
                return false;
            }

            return this.journey.Meters >= m;
        }
    }
}
