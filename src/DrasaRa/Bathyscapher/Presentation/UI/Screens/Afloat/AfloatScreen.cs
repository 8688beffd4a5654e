/*
 * Picks the afloat scene's look and applies it to the back and front Spine skeletons and to every
 * colorizer. The tutorial look wins while the first-afloat tutorial state is unset, then the storm
 * look while a storm is active, and otherwise the device's local hour picks a time of day. The
 * check runs in Start and again when the application resumes. Each look sets a looping animation
 * on track 0 of both skeletons and calls the same-named method on every colorizer.
 */
using Spine;
using Spine.Unity;
using UnityEngine;
using Animation = Spine.Animation;
using DrasaRa.Bathyscapher.Model.Tutorial;
using Zenject;
using DrasaRa.Bathyscapher.Model.Gaming;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Afloat
{
    public class AfloatScreen : MonoBehaviour
    {
        [SerializeField]
        private AfloatDayColorizer[] colorizers;
        /// <summary>
        /// Lower hour bounds, from 0 to 23, of the time-of-day bands; each band runs up to the next
        /// bound, and hours in no band count as night.
        /// </summary>
        [SerializeField]
        private int morningLowerHour = 3;
        [SerializeField]
        private int dayLowerHour = 11;
        [SerializeField]
        private int eveningLowerHour = 16;
        [SerializeField]
        private int nightLowerHour;
        [SerializeField]
        private SkeletonGraphic backgroundSkeleton;
        [SerializeField]
        private SkeletonGraphic foregroundSkeleton;

        [SerializeField]
        private string bgMorningAnimation = "idle_dawn";
        [SerializeField]
        private string bgDayAnimation = "idle_day";
        [SerializeField]
        private string bgEveningAnimation = "idle_sunset";
        [SerializeField]
        private string bgNightAnimation = "idle_night";
        [SerializeField]
        private string bgStormAnimation = "idle_storm";
        [SerializeField]
        private string bgTutorialAnimation = "idle_tutorial";

        [SerializeField]
        private string fgNormalAnimation = "idle";
        [SerializeField]
        private string fgStormAnimation = "idle_storm";
        [SerializeField]
        private string fgTutorialAnimation = "idle_tutorial";

        private TutorialManager tutorialManager;
        private IGamingManager gaming;

        [Inject]
        private void Inject(IGamingManager gaming, TutorialManager tutorialManager)
        {
            this.gaming = gaming;
            this.tutorialManager = tutorialManager;
        }

        private void Start()
        {
            UpdateBackground();
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            // Skips the refresh when the component is disabled or already destroyed.
            if (gameObject == null || this == null || !enabled)
            {
                return;
            }
            // Only resuming refreshes, so the look follows the clock after the app was in the
            // background.
            if (!pauseStatus)
            {
                UpdateBackground();
            }
        }

        private void UpdateBackground()
        {
            if (!tutorialManager.State.FirstAfloat)
            {
                SetupForTutorial();
                return;
            }
            if (gaming.State.Journey.StormProcessor.StormIsActive)
            {
                SetupForStorm();
                return;
            }
            // Local hour from 0 to 23; with the defaults, hour 9 is at least 3 and below 11, so it
            // gives morning.
            int hour = System.DateTime.Now.Hour;
            if (hour >= morningLowerHour && hour < dayLowerHour)
            {
                SetupForMorning();
            }
            else if (hour >= dayLowerHour && hour < eveningLowerHour)
            {
                SetupForDay();
            }
            else if (hour >= eveningLowerHour && hour < nightLowerHour)
            {
                SetupForEvening();
            }
            else
            {
                SetupForNight();
            }
        }

        private void SetupForStorm()
        {
            // Storm is the only mood that changes the foreground animation apart from the
            // tutorial.
            backgroundSkeleton.AnimationState.SetAnimation(0, bgStormAnimation, true);
            foregroundSkeleton.AnimationState.SetAnimation(0, fgStormAnimation, true);
            for (int i = 0; i < colorizers.Length; i++)
            {
                colorizers[i].SetupForStorm();
            }
        }

        private void SetupForNight()
        {
            backgroundSkeleton.AnimationState.SetAnimation(0, bgNightAnimation, true);
            foregroundSkeleton.AnimationState.SetAnimation(0, fgNormalAnimation, true);
            for (int i = 0; i < colorizers.Length; i++)
            {
                colorizers[i].SetupForNight();
            }
        }

        private void SetupForMorning()
        {
            backgroundSkeleton.AnimationState.SetAnimation(0, bgMorningAnimation, true);
            foregroundSkeleton.AnimationState.SetAnimation(0, fgNormalAnimation, true);
            for (int i = 0; i < colorizers.Length; i++)
            {
                colorizers[i].SetupForMorning();
            }
        }

        private void SetupForDay()
        {
            backgroundSkeleton.AnimationState.SetAnimation(0, bgDayAnimation, true);
            foregroundSkeleton.AnimationState.SetAnimation(0, fgNormalAnimation, true);
            for (int i = 0; i < colorizers.Length; i++)
            {
                colorizers[i].SetupForDay();
            }
        }

        private void SetupForEvening()
        {
            backgroundSkeleton.AnimationState.SetAnimation(0, bgEveningAnimation, true);
            foregroundSkeleton.AnimationState.SetAnimation(0, fgNormalAnimation, true);
            for (int i = 0; i < colorizers.Length; i++)
            {
                colorizers[i].SetupForEvening();
            }
        }

        private void SetupForTutorial()
        {
            backgroundSkeleton.AnimationState.SetAnimation(0, bgTutorialAnimation, true);
            foregroundSkeleton.AnimationState.SetAnimation(0, fgTutorialAnimation, true);
            for (int i = 0; i < colorizers.Length; i++)
            {
                colorizers[i].SetupForTutorial();
            }
        }
    }
}
