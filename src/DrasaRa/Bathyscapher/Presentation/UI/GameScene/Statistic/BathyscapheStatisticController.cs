/*
 * Drives the bathyscaphe statistics panel. SetInfo fills the texts, the odometer-reset marks, the
 * screenshot controller and each CharacteristicStatController from one BathyscapheInfo, which can
 * be compared with a second one. Show and Hide slide the panel in from below and back out with
 * LeanTween while fading the top canvas group; Show checks tutorial state first and may close all
 * screens instead. Zenject injection must run before SetInfo or Show, and Awake must run before
 * the buttons or back press work. Close requests from the button or back press are only published
 * through OnCloseRequested; the panel does not hide itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using DrasaRa.Bathyscapher.Audio;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using DrasaRa.Bathyscapher.ViewModel.Amounts;
using DrasaRa.Common;
using DrasaRa.Common.CameraUtils;
using TorroLor;
using TorroLor.GameCore;
using TorroLor.GameCore.Features.BackPress;
using TorroLor.GameCore.Features.CoreDefaults;
using TorroLor.Utils;
using I2.Loc;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using TutorialManager = DrasaRa.Bathyscapher.Model.Tutorial.TutorialManager;

namespace DrasaRa.Bathyscapher.Presentation.UI.GameScene.Statistic
{ 
    [RequireComponent(typeof(RectTransform))]
    public class BathyscapheStatisticController : MonoBehaviour, IBackPressListener
    {
        #region editor

        [SerializeField] 
        private Text nameText;

        [SerializeField] 
        private Text emptyHoldSpeedText;

        [SerializeField] 
        private Text fullHoldSpeedText;

        [SerializeField]
        private Text weightText;

        [SerializeField] 
        private Text weightDiffText;

        [SerializeField]
        private GameObject weightDiffContainer;

        [SerializeField]
        private Button showButton;

        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private CharacteristicStatController[] statControllers;

        [SerializeField]
        private Screenshot.ScreenshotController screenshotController;

        [SerializeField]
        private Image screenshotImage;

        [SerializeField]
        private CanvasGroup top;

        [SerializeField] 
        private Text kilometers;

        [SerializeField] 
        private GameObject amountOfOdometerReset;

        [SerializeField] 
        private LocalizationParamsManager  amountOfOdometerResetText;

        [SerializeField]
        private List<GameObject> marks = new List<GameObject>();

        #endregion
        #region vars

        /// <summary>
        /// Duration in seconds of both the slide and the fade in Show and Hide.
        /// </summary>
        [SerializeField]
        private float transitiontime = 0.2f;

        [SerializeField] 
        private Image userIcon;

        /// <summary>
        /// These features are looked up in Awake, not injected, so the back press listener calls in
        /// Show, Hide and OnDestroy need Awake to have run first.
        /// </summary>
        private BackPressFeature backPressFeature;
        private CoreDefaultsFeature coreDefaults;

        /// <summary>
        /// Holds the button click subscriptions made in Awake and disposed in OnDestroy.
        /// </summary>
        private CompositeDisposable subscription = new CompositeDisposable();
        /// <summary>
        /// Fires with null on each close click or back press. Subscribers to OnCloseRequested
        /// decide whether to call Hide.
        /// </summary>
        private Subject<Null> onCloseRequested = new Subject<Null>();
        private bool screenshot;
        
        private GameConfiguration gameConfiguration;
        private Journey journey;
        private IScreenData screenData;
        private SoundManager soundManager;
        private TutorialManager tutorialManager;
        private ScreenSystem screenSystem;
        IGamingManager gamingManager;
        
        private RectTransform rectTransform;

        /// <summary>
        /// Cached on first access, so Show and Hide do not call GetComponent for every tween.
        /// </summary>
        public RectTransform RectTransform => rectTransform ?? (rectTransform = GetComponent<RectTransform>());
        public IObservable<Null> OnCloseRequested => onCloseRequested;
        #endregion

        [Inject]
        private void Inject(GameConfiguration gameConfiguration, IGamingManager gamingManager, IScreenData screenData,
            SoundManager soundManager, TutorialManager tutorialManager, ScreenSystem screenSystem)
        {
            this.gameConfiguration = gameConfiguration;
            // The journey is read once here, and SetInfo takes kilometers and reset counts from
            // this reference.
            journey = gamingManager.State.Journey;
            this.screenData = screenData;
            this.soundManager = soundManager;
            this.tutorialManager = tutorialManager;
            this.screenSystem = screenSystem;
            this.gamingManager = gamingManager;
        }

        private void Awake()
        {
            backPressFeature = BBGC.Features.GetFeature<BackPressFeature>();
            coreDefaults = BBGC.Features.GetFeature<CoreDefaultsFeature>();
            closeButton.OnClickAsObservable().Subscribe(_ => OnCloseClick()).AddTo(subscription);
            showButton.OnClickAsObservable().Subscribe(_ => OnShowClick()).AddTo(subscription);
        }

        private void OnDestroy()
        {
            RxUtils.SafeUnsubscribe(ref subscription);
            backPressFeature.RemoveListener(this);
            // Stops LeanTween tweens and delayed calls registered on this GameObject, such as the
            // slide and the new-mark delay, so they do not run on a destroyed panel.
            LeanTween.cancel(gameObject);
        }

        /// <summary>
        /// Does nothing when current is null. Other only feeds the weight and per-stat differences,
        /// and showNewMark animates the newest odometer mark.
        /// </summary>
        public void SetInfo(BathyscapheInfo current, BathyscapheInfo other = null, bool sharingEnabled = true, bool showNewMark = false)
        { 
            if (current == null) { return; }

            // The invariant format is cloned so its group separator can be changed. Kilometers
            // always use a space between groups whatever the device culture, so 1234567.8 becomes
            // "1 234 568".
            var numberFormat = (NumberFormatInfo) CultureInfo.InvariantCulture.NumberFormat.Clone();
            numberFormat.NumberGroupSeparator = " ";

            kilometers.text = journey.Kilometers.ToString("#,0.", numberFormat);
            if(journey.AmountOfOdometerReset > 0)
            {
                amountOfOdometerResetText.SetParameterValue("VALUE", journey.AmountOfOdometerReset.ToString(), false);

                // Enables the first AmountOfOdometerReset marks. With 3 resets and 5 marks,
                // indices 0 to 2 show and index 2 is the one animated. If resets exceed the mark
                // count, all marks show and none animates.
                for (var i = 0; i < marks.Count; i++)
                {
                    marks[i].SetActive(i < journey.AmountOfOdometerReset);
                    if (showNewMark && i == journey.AmountOfOdometerReset - 1)
                    {
                        ShowNewMark(marks[i]);
                    }
                }

                amountOfOdometerReset.SetActive(true);
            } 
            else 
            {
                amountOfOdometerReset.SetActive(false);
            }
            screenshotController.SetInfo(current, journey.Kilometers);
            showButton.gameObject.SetActive(sharingEnabled);
            nameText.text = ScriptLocalization.Get(current.name).ToUpperInvariant();
            // Speeds below 10 keep two decimals and larger ones are rounded to whole numbers, so
            // 7.456 gives "7.46" and 12.6 gives "13". Unlike kilometers, these use the current
            // culture.
            emptyHoldSpeedText.text = (current.emptyHoldSpeed < 10 ? current.emptyHoldSpeed.ToString("0.00") : current.emptyHoldSpeed.ToString("0."));
            fullHoldSpeedText.text = (current.fullHoldSpeed < 10 ? current.fullHoldSpeed.ToString("0.00") : current.fullHoldSpeed.ToString("0."));
            weightText.text = current.weight.ToString("0.");
            double weightDiff = 0;
            if (other != null)
            {
                // The difference is truncated to whole units before the zero check. A gap under
                // one unit, such as 1000.7 against 1000.2, counts as zero and hides the diff.
                weightDiff = (long)(current.weight - other.weight);
            }

            if (weightDiff != 0)
            {
                weightDiffContainer.SetActive(true);

                var unit = ScriptLocalization.Get("WEIGHT_UNIT").ToUpperInvariant();
                // The localized weight unit, upper-cased, is appended after the formatted
                // difference.
                weightDiffText.text = string.Format("{0}{1}", AmountUtils.ToPrettyString(weightDiff, false, "{0:} {1}", false), unit);
            }
            else
            {
                weightDiffContainer.SetActive(false);
            }
            // Each stat controller applies its own characteristic from the same pair of
            // bathyscaphes.
            for (int i = 0; i < statControllers.Length; i++)
            {
                statControllers[i].SetupCharacteristic(current, other);
            }
        }

        /// <summary>
        /// Tutorial checks come first. An unfinished basic tutorial shows a message whose callback
        /// closes all screens, and a pending new-bathyscaphe tutorial closes all screens at once.
        /// In both cases the panel stays hidden and no back press listener is added.
        /// </summary>
        public void Show()
        {
            if (!tutorialManager.State.BasicTutorialCompleted)
            {
                var messages = new List<string>();
                messages.Add(LocalizationUtils.Instance.GetString("TUTORIAL_INSTAL_OF_DETAIL_PART").ToUpperInvariant());
                screenSystem.ShowTutorialMessage(messages, screenSystem.CloseAllScreens);
                return;
            }
            // Opening the panel after the new bathyscaphe craft counts as finishing that tutorial
            // step.
            if (tutorialManager.State.NewBathyscapheCraftCompleted && !tutorialManager.State.NewBathyscapheTutorialCompleted)
            {
                tutorialManager.NewBathyscapheTutorialCompleted();
            }
            
            if (!tutorialManager.State.NewBathyscapheCraftCompleted && tutorialManager.CanShowNewBathyscapheTutorial)
            {
                screenSystem.CloseAllScreens();
                return;
            }
            // The panel starts one full height below its resting anchored position with the top
            // group transparent. It is activated before the tween starts so the move is visible.
            backPressFeature.AddListener(this);
            top.alpha = 0;
            var end = Vector2.zero;
            var offset = Vector2.zero;
            offset.y -= RectTransform.rect.height;
            RectTransform.anchoredPosition = offset;
            gameObject.SetActive(true);
            LeanTween.moveAnchored(RectTransform, end, transitiontime).setEaseOutQuart();
            LeanTween.alphaCanvas(top, 1, transitiontime);
        }

        /// <summary>
        /// Slides the panel down by its own height and fades the top group out, then deactivates
        /// the panel and invokes onComplete. The back press listener is removed at once, before the
        /// animation ends.
        /// </summary>
        public void Hide(Block onComplete = null)
        {
            backPressFeature.RemoveListener(this);
            var end = Vector2.zero;
            end.y -= RectTransform.rect.height;
            
            LeanTween.moveAnchored(RectTransform, end, transitiontime).setEaseInQuart().setOnComplete(() =>
            {
                gameObject.SetActive(false);
                onComplete?.Invoke();
            });
            LeanTween.alphaCanvas(top, 0, transitiontime);
        }
        /// <summary>
        /// Sets the mark to zero alpha and a flattened scale of (0, 0, 1). After one second it
        /// fades in and grows to full scale over one second with an overshooting ease. The null
        /// checks cover a mark destroyed before or during the delay.
        /// </summary>
        private void ShowNewMark(GameObject newMark)
        {
            if (newMark == null)
                return;

            var newMarkImage = newMark.GetComponent<Image>();

            var color = newMarkImage.color;
            color.a = 0;
            newMarkImage.color = color;
            newMark.transform.localScale = Vector3.forward;
            LeanTween.delayedCall(gameObject, 1,
                () =>
                {
                    if (newMark == null)
                        return;

                    LeanTween.alphaGraphic(newMark.GetComponent<Image>(), 1, 1);
                    LeanTween.scale(newMark, Vector3.one, 1).setEaseOutBack();
                });
        }
        #region click
        /// <summary>
        /// Only plays the tap sound and raises the close request; hiding is left to
        /// OnCloseRequested subscribers.
        /// </summary>
        private void OnCloseClick()
        {
            soundManager.Play(TypesOfSound.Tap);
            
            onCloseRequested.OnNext(null);
        }

        /// <summary>
        /// Notifies the quest manager of a share before opening the native share sheet with the
        /// configured link and the localized text and caption.
        /// </summary>
        private void OnShowClick()
        {
            gamingManager.State.QuestManager.OnShareSubject.OnNext(null);
            soundManager.Play(TypesOfSound.Tap);

            NativeUtils.ShareUrl(
                coreDefaults.ShareLink,
                ScriptLocalization.Get("SHARE_URL_TEXT"),
                ScriptLocalization.Get("SHARE_URL_CAPTION"),
                null);
        }

        /// <summary>
        /// Waits for the end of the frame, makes the screenshot view opaque and forces a main
        /// camera render before capturing the screenshot controller's rect.
        /// </summary>
        private IEnumerator CaptureScreenshot()
        {
            yield return new WaitForEndOfFrame();
            var screenshotTransform = screenshotController.RectTransform;
            screenshotController.CanvasGroup.alpha = 1;
            Camera.main.Render();
            var path = ScreenshotUtils.CaptureScreenshot(screenshotTransform, screenData);
            Debug.Log($"Screenshot captured at {path}");

        }

        private void OnApplicationPause(bool paused)
        {
            if (!paused && screenshot){
                screenshotImage.gameObject.SetActive(false);
            }
        }

        private void Share(string pathImage)
        {
            var link = coreDefaults.ShareLink;
            NativeUtils.ShareUrl(
                link,
                ScriptLocalization.Get("SHARE_URL_TEXT"),
                ScriptLocalization.Get("SHARE_URL_CAPTION"),
                null);
        }

        #endregion

        /// <summary>
        /// A back press takes the same path as the close button, so it also plays the tap sound and
        /// raises OnCloseRequested; it returns true.
        /// </summary>
        bool IBackPressListener.OnBackPress()
        {
            OnCloseClick();
            return true;
        }
    }
}
