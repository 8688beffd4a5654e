/*
 * Drives the storm panel: remaining time, extraction and speed penalties, a left/right deviation
 * bar with warning states, and buttons that open the ship's wheel and storm help screens. Start
 * subscribes to storm-processor events, a per-second timer and screen-system events, then fills
 * the panel from the processor's current state. OnStormChange shows a storm-began or storm-ended
 * screen and marks the user notified, but only when no screen, teleport or new location is
 * showing. OnAllScreenClosed retries it after screens close. All subscriptions share one
 * CompositeDisposable released in OnDestroy.
 */
using System;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Analytics;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Storm;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using DrasaRa.Bathyscapher.Views.Elements;
using DrasaRa.Common;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Storm {
    /// <summary>
    /// Отвечает за отображение предупреждения о шторме на экране артефакта.
    /// </summary>
    public class StormInfoController : MonoBehaviour {
        [SerializeField] Text time;
        [SerializeField] Text extractionSpeed;
        [SerializeField] Text speed;
        [SerializeField] StormButton shipsWheelButton;
        [SerializeField] Button helpButton;
        [SerializeField] GameObject container;

        [SerializeField] RectTransform deviationLeft;
        [SerializeField] RectTransform deviationRight;
        [SerializeField] GameObject centerGreenLine;

        /// <summary>
        /// Width in UI units that a deviation bar reaches when the deviation equals
        /// BaseData.maxDeviation.
        /// </summary>
        [SerializeField] float maxDeviationLength = 100;
        /// <summary>
        /// Fraction of maxDeviation below which the center green line is shown.
        /// </summary>
        [SerializeField] float percentageOfMinDeviation = 0.02f;
        /// <summary>
        /// Fraction of maxDeviation above which the wheel button switches to its warning look.
        /// </summary>
        [SerializeField] float percentageOfMaxDeviation = 0.9f;

        CompositeDisposable subscription = new CompositeDisposable();

        StormProcessor processor;
        ScreenSystem screenSystem;
        IGamingManager gamingManager;
        GlobalDiscreteTimer globalDiscreteTimer;

        [Inject]
        void Inject(IGamingManager gamingManager, GlobalDiscreteTimer globalDiscreteTimer,
            ScreenSystem screenSystem) {
            processor = gamingManager.State.Journey.StormProcessor;
            this.globalDiscreteTimer = globalDiscreteTimer;
            this.screenSystem = screenSystem;
            this.gamingManager = gamingManager;
        }

        void Start() {
            processor.OnChangeDeviation.Subscribe(OnChangeDeviation).AddTo(subscription);
            processor.OnStormChange.Subscribe(OnStormChange).AddTo(subscription);
            processor.OnStormHelpBuy.Subscribe(OnStormHelpBuy).AddTo(subscription);
            globalDiscreteTimer.OnSecondPassed.Subscribe(OnTimerTick).AddTo(subscription);

            shipsWheelButton.Button
                .OnClickAsObservable()
                .Subscribe(OnShipsWheelButtonClicked)
                .AddTo(subscription);

            helpButton.OnClickAsObservable()
                .Subscribe(OnHelpButtonClicked)
                .AddTo(subscription);

            screenSystem.OnAllScreenClosed.Subscribe(OnAllScreenClosed).AddTo(subscription);
            screenSystem.OnScreenOnTop.Subscribe(OnScreenOnTop)
                .AddTo(subscription);

            container.SetActive(processor.StormIsActive);
            // Shown as a rounded negative percentage, e.g. a factor of 0.75 prints "-25%".
            extractionSpeed.text = $"-{(1 - processor.BaseData.extractionSpeedFactor) * 100:0}%";
            speed.text = $"-{(1 - processor.CurrentSpeed) * 100:0}%";

            // Called with null so the timer text and deviation bars are painted at once, instead
            // of waiting for the first tick or deviation event.
            OnTimerTick(null);
            OnChangeDeviation(null);
        }

        void OnDestroy() {
            RxUtils.SafeUnsubscribe(ref subscription);
            // Stops any LeanTween tweens still attached to this object.
            LeanTween.cancel(gameObject);
        }

        void OnShipsWheelButtonClicked(Unit unit) {
            screenSystem.ShowShipsWheel();
        }

        void OnHelpButtonClicked(Unit unit) {
            screenSystem.ShowStormHelp();
        }

        void OnAllScreenClosed(Null _) {
            // Once the storm is over and the user was notified, there is nothing to show.
            // Otherwise the panel reappears and the notification is retried, since it may have
            // been held back while a screen was open.
            if (!processor.StormIsActive && processor.IsUserNotified) return;

            container.SetActive(true);
            OnStormChange(null);
        }

        /// <summary>
        /// During an active storm, the panel hides under any screen on top; OnAllScreenClosed
        /// brings it back.
        /// </summary>
        void OnScreenOnTop(Screens.Screen screen) {
            if (processor.StormIsActive) {
                container.SetActive(false);
            }
        }

        void OnStormChange(Null _) {
            // Each guard below only postpones the notification, because OnAllScreenClosed calls
            // this method again when the screens close.
            if (processor.IsUserNotified) return;
            if (screenSystem.IsHasAnyScreen) return;
            if (gamingManager.TeleportIsShow) return;
            if (gamingManager.State.Journey.NewLocation) return;


            if (processor.StormIsActive) {
                AnalyticsManager.Instance.StormBegan();
                screenSystem.ShowStormBegan();
            } else {
                screenSystem.ShowStormEnded();
            }

            // After this call, later invocations stop at the first guard until the processor
            // reports the user as not notified again.
            processor.UserNotified();
            container.SetActive(processor.StormIsActive);
        }

        void OnChangeDeviation(Null _) {
            float deviation = processor.BathyscapheDeviation;

            // Positive deviation grows the right bar; zero or negative grows the left bar and
            // clears the other. Example: maxDeviation 10, deviation -4 and length 100 give a left
            // width of 40 and a right width of 0.
            if (deviation > 0) {
                deviationRight.sizeDelta = new Vector2(
                    maxDeviationLength * Mathf.Abs(deviation) / processor.BaseData.maxDeviation,
                    deviationRight.sizeDelta.y);
                deviationLeft.sizeDelta = new Vector2(0, deviationLeft.sizeDelta.y);
            } else {
                deviationLeft.sizeDelta = new Vector2(
                    maxDeviationLength * Mathf.Abs(deviation) / processor.BaseData.maxDeviation,
                    deviationLeft.sizeDelta.y);
                deviationRight.sizeDelta = new Vector2(0, deviationRight.sizeDelta.y);
            }

            // With the defaults and maxDeviation 10, a deviation above 9 shows the warning and one
            // below 0.2 shows the green line. While in warning, the green line keeps its previous
            // state.
            if (Mathf.Abs(deviation) > processor.BaseData.maxDeviation * percentageOfMaxDeviation) {
                shipsWheelButton.SetWarning();
            } else {
                shipsWheelButton.SetNormal();

                if (Mathf.Abs(deviation) < processor.BaseData.maxDeviation * percentageOfMinDeviation) {
                    centerGreenLine.SetActive(true);
                } else {
                    centerGreenLine.SetActive(false);
                }
            }

            // The speed penalty is refreshed on every deviation event as well as in Start.
            speed.text = $"-{(1 - processor.CurrentSpeed) * 100:0}%";
        }

        void OnStormHelpBuy(Null _) {
            screenSystem.ShowStormTow();
        }

        void OnTimerTick(Null _) {
            // Refreshed on each timer second and once in Start.
            time.text = TimeUtils.SecondsToHHMMSS(processor.TimeToFinish);
        }
    }
}
