/*
 * Shows the resource storage fill level on a button image and opens the hold screen when the
 * button is clicked. The target fill is read from the storage at Start and on each tick of the
 * global one-second timer. Small changes snap at once, while larger ones are eased in Update,
 * which switches itself off once the image reaches the target. Both subscriptions share one
 * CompositeDisposable that is disposed in OnDestroy.
 */
using System;
using TorroLor;
using DrasaRa.Bathyscapher.Audio;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.UI {

    public class StorageButtonPresenter : MonoBehaviour {

        [SerializeField] private Button button;
        [SerializeField] private Image fillImage;

        [Header("Настройки заполнения")]
        [SerializeField] private float minDeltaAmount = 0.005f;
        [SerializeField] private float fillLerpCoefficient = 0.05f;

        private ResourceStorage storage;
        private ScreenSystem screenSystem;
        private GlobalDiscreteTimer timer;
        private CompositeDisposable subscription = new CompositeDisposable();
        private SoundManager soundManager;
        private TutorialManager tutorialManager;

        /// <summary>
        /// Fill value that Update eases toward; Update disables the component once the image equals
        /// it.
        /// </summary>
        private float targetFillAmount;

        [Inject]
        private void Inject(
                IGamingManager game,
                ScreenSystem inScreenSystem,
                GlobalDiscreteTimer inTimer,
                SoundManager soundManager,
                TutorialManager tutorialManager
        ) {
            this.soundManager = soundManager;
            storage = game.State.BathyscapheModule.ResourceStorage;
            screenSystem = inScreenSystem;
            timer = inTimer;
            this.tutorialManager = tutorialManager;
        }

        private void Awake() {
            if(button != null) {
                button.OnClickAsObservable().Subscribe(OnOpenHoldRequest).AddTo(subscription);
            }
        }

        private void Start() {
            timer.OnSecondPassed.Subscribe(OnSecondPassed).AddTo(subscription);

            UpdateFillRate(true);
        }

        private void OnDestroy() {
            if(subscription != null) {
                subscription.Dispose();
            }
            subscription = null;
        }

        private void Update() {
            if(fillImage.fillAmount == targetFillAmount) {
                enabled = false;
                return;
            }

            // Within minDeltaAmount the value snaps, which makes the exact equality above hold on
            // the next frame; otherwise each frame covers fillLerpCoefficient of the gap, so 0.2
            // heading to 0.6 with 0.05 becomes 0.22.
            if(CheckAmountForDelta()) {
                fillImage.fillAmount = targetFillAmount;
            } else {
                fillImage.fillAmount = Mathf.Lerp(fillImage.fillAmount, targetFillAmount, fillLerpCoefficient);
            }
        }

        private void OnSecondPassed(Null @null) {
            UpdateFillRate(false);
        }

        private void UpdateFillRate(bool force = false) {
            float targetAmount = storage.FillPercentage;
            // The forced path used at Start sets the image directly, with no easing.
            if(force) {
                targetFillAmount = targetAmount;
                fillImage.fillAmount = targetAmount;
            } else if(targetFillAmount != targetAmount) {
                targetFillAmount = targetAmount;
                if (CheckAmountForDelta()) {
                    fillImage.fillAmount = targetFillAmount;
                } else {
                    // Re-enables Update only for a change too large to snap.
                    enabled = true;
                }
            } 
        }

        private bool CheckAmountForDelta() {
            float amountDelta = Mathf.Abs(fillImage.fillAmount - targetFillAmount);

            return amountDelta <= minDeltaAmount;
        }

        private void OnOpenHoldRequest(Unit unit) {
            // && binds tighter than ||, so clicks are ignored when the basic tutorial is
            // unfinished but its resource-sale part is done, or when the new bathyscaphe gift is
            // done but its tutorial is not.
            if(!tutorialManager.State.BasicTutorialCompleted
               && tutorialManager.State.SaleOfResourcePartCompleted
               || tutorialManager.State.NewBathyscapheGiftCompleted
               && !tutorialManager.State.NewBathyscapheTutorialCompleted) {
                return;
            }

            soundManager.Play(TypesOfSound.OpeningHold);
            screenSystem.ShowHold();
        }
    }
}
