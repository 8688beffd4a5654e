/*
 * Plays the full-screen teleport sequence and hands the teleport itself to the gaming manager.
 * When the manager announces a start, it blocks surfacing, hides the screen system and navigation
 * bar, and starts loading the ocean. ShowTeleport fades the screen in, then StartAnimation spins
 * three circles and speeds up the ocean. At the peak, the manager's TeleportTick coroutine runs
 * while a one-second spin loop repeats, and OnTeleportTickEnd winds everything down. EndShow shows
 * the travel-time text and then either the free-teleport offers or a timed exit. ExitTeleport
 * restores the UI, reports the end to the manager and lifts the surfacing block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TorroLor;
using TorroLor.GameCore;
using TorroLor.GameCore.Features.BackPress;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Presentation.Game;
using DrasaRa.Bathyscapher.Presentation.Game.Oceans;
using DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration;
using DrasaRa.Bathyscapher.Presentation.UI.GameScene.NavigationBar;
using DrasaRa.Bathyscapher.Presentation.UI.Screens.Artifacts;
using DrasaRa.Bathyscapher.Views.FX;
using DrasaRa.Common;
using I2.Loc;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Random = UnityEngine.Random;

namespace DrasaRa.Bathyscapher.Presentation.UI.Teleport {
    public class TeleportScreen : MonoBehaviour, IBackPressListener {
        [SerializeField] AnalogGlitch glitch;
        [SerializeField] GameObject root;
        [SerializeField] Image background;
        [SerializeField] Button closeOffenTeleportsButton;
        [SerializeField] CanvasGroup screen;
        [SerializeField] CanvasGroup screenSystem;
        [SerializeField] OfferTeleportsController offerTeleportsController;
        [SerializeField] TeleportItem[] teleportItems;
        [SerializeField] GameObject smallCircle;
        [SerializeField] GameObject midCircle;
        [SerializeField] GameObject bigCircle;
        [SerializeField] OceanPresenter oceanPresenter;
        [SerializeField] NavigationBarPresenter navigationBarPresenter;
        [SerializeField] CanvasGroup text;
        [SerializeField] Localize textLocalize;
        [SerializeField] LocalizationParamsManager textL10nPrams;

        [SerializeField] float teleportAnimationTime = 10f;
        [SerializeField] float maxSpeed = 16f;
        [SerializeField] float infoTime = 3f;
        [SerializeField] BoxCollider2D boxCollider;

        CompositeDisposable subscription = new CompositeDisposable();

        IGamingManager gamingManager;

        BackPressFeature backPressFeature;
        IList<TeleportData> teleports;
        SceneChanger sceneChanger;
        AppController appController;
        TeleportData teleportData;
        bool teleportWaiting;
        bool navigationBarVisble;
        /// <summary>
        /// Counts starts since the last ExitTeleport. Only the first records the navigation bar's
        /// visibility, so a second start before exit, when the bar is already hidden, does not
        /// store it as hidden.
        /// </summary>
        int teleportCount;

        [Inject]
        void Inject(IGamingManager gamingManager, GameConfiguration configuration, SceneChanger surfacingController,
            AppController appController) {
            this.gamingManager = gamingManager;
            teleports = configuration.collections.teleports;
            sceneChanger = surfacingController;
            this.appController = appController;
        }

        void Awake() {
            backPressFeature = BBGC.Features.GetFeature<BackPressFeature>();
            for (int i = 0; i < teleportItems.Length; i++) {
                // Items beyond the configured teleport count get null data.
                TeleportData teleportData = i < teleports.Count ? teleports[i] : null;
                teleportItems[i].TeleportData = teleportData;
                teleportItems[i].teleportScreen = this;
            }
        }

        void Start() {
            gamingManager.OnTeleportShowStarted.Subscribe(OnStartShowTeleport).AddTo(subscription);
            closeOffenTeleportsButton.OnClickAsObservable()
                .Subscribe(OnCloseOffenTeleports)
                .AddTo(subscription);

            Rect rect = gameObject.GetComponent<RectTransform>().rect;
            // Sizes the collider to this object's rect once, at start.
            boxCollider.size = new Vector2(rect.width, rect.height);
        }

        void OnDestroy() {
            RxUtils.SafeUnsubscribe(ref subscription);

            backPressFeature.RemoveListener(this);
            LeanTween.cancel(gameObject);
        }

        bool IBackPressListener.OnBackPress() {
            // Returns true for every back press while registered. Registration happens in
            // OnStartShowTeleport and is removed on selection, exit and destroy.
            return true;
        }

        public void OnTeleportSelected(TeleportData teleportData) {
            // The screen system is made visible again before the manager applies the selected
            // teleport.
            backPressFeature.RemoveListener(this);

            screenSystem.gameObject.SetActive(true);
            screenSystem.alpha = 1;
            gamingManager.ApplyTeleport(teleportData, null);
        }

        void OnStartShowTeleport(TeleportData teleportData) {
            sceneChanger.RegisterSurfacingBlocker(this);
            backPressFeature.AddListener(this);
            root.SetActive(true);
            this.teleportData = teleportData;
            // ShowTeleport is passed to ForcedLoadOcean inside a Block; the visible fade-in starts
            // from there.
            oceanPresenter.ForcedLoadOcean(new Block(ShowTeleport));
            text.alpha = 0;

            teleportCount++;
            if (teleportCount == 1) {
                navigationBarVisble = navigationBarPresenter.Visible;
            }

            if (navigationBarVisble) {
                navigationBarPresenter.Visible = false;
            }

            // For a free teleport, the offer panel is reset now so it can animate in at EndShow.
            if (teleportData.IsFree) {
                offerTeleportsController.PrepareAnimation();
            }

            offerTeleportsController.gameObject.SetActive(false);

            LeanTween.alphaCanvas(screenSystem, 0, .2f)
                .setOnComplete(() => { screenSystem.gameObject.SetActive(false); });
        }

        void ShowTeleport() {
            screen.gameObject.SetActive(true);
            LeanTween.alphaCanvas(screen, 1, .3f).setOnComplete(StartAnimation);
        }

        void StartAnimation() {
            // Each half of the show lasts teleportAnimationTime / 2, which is 5 seconds with the
            // default of 10; the circles spin in opposite directions at different amounts.
            LeanTween.rotateZ(smallCircle, 10000, teleportAnimationTime / 2).setEaseInQuart();
            LeanTween.rotateZ(midCircle, -7500, teleportAnimationTime / 2).setEaseInQuart();
            LeanTween.rotateZ(bigCircle, 5000, teleportAnimationTime / 2).setEaseInQuart();
            LeanTween.alphaGraphic(background, 1, teleportAnimationTime / 2).setEaseInQuart();

            LeanTween.value(gameObject, SpeedUpdate, 1, maxSpeed, teleportAnimationTime / 2).setEaseInQuart();

            // The glitch switches on one second before the peak and ramps to 0.8 over that second;
            // with the defaults it runs from 4 s to 5 s.
            LeanTween.delayedCall(gameObject, teleportAnimationTime / 2 - 1, () => {
                glitch.enabled = true;
                LeanTween.value(gameObject, GlitchUpdate, 0f, 0.8f, 1f).setEaseInQuart();
            });

            LeanTween.delayedCall(gameObject, teleportAnimationTime / 2, AnimationPeak);
        }

        void SpeedUpdate(float value) {
            oceanPresenter.ChangeSpeed(value);
        }

        void GlitchUpdate(float value) {
            glitch.colorDrift = value;
            glitch.scanLineJitter = value;
        }

        void AnimationPeak() {
            // The flag keeps TeleportWaitingLoop rescheduling itself each second until
            // OnTeleportTickEnd clears it.
            teleportWaiting = true;
            TeleportWaitingLoop();
            // Started on appController, so the coroutine runs on that component rather than on
            // this screen.
            appController.StartCoroutine(gamingManager.TeleportTick(teleportData, OnTeleportTickEnd));
        }

        void TeleportWaitingLoop() {
            if (!teleportWaiting) return;

            LeanTween.rotateZ(smallCircle, 2000, 1);
            LeanTween.rotateZ(midCircle, -2000, 1);
            LeanTween.rotateZ(bigCircle, 2000, 1);

            LeanTween.delayedCall(gameObject, 1.0f, TeleportWaitingLoop);
        }

        void OnTeleportTickEnd() {
            teleportWaiting = false;
            // Cancels the loop's rotations so they do not run alongside the wind-down rotations.
            LeanTween.cancel(smallCircle);
            LeanTween.cancel(midCircle);
            LeanTween.cancel(bigCircle);

            LeanTween.rotateZ(smallCircle, 10000, teleportAnimationTime / 2).setEaseOutQuart();
            LeanTween.rotateZ(midCircle, -7500, teleportAnimationTime / 2).setEaseOutQuart();
            LeanTween.rotateZ(bigCircle, 5000, teleportAnimationTime / 2).setEaseOutQuart();

            // Mirrors the spin-up: ocean speed falls from maxSpeed to 1 and the glitch from 0.8 to
            // 0, while the background settles at 0.88 instead of 0.
            LeanTween.value(gameObject, SpeedUpdate, maxSpeed, 1f, teleportAnimationTime / 2).setEaseOutQuart();

            LeanTween.alphaGraphic(background, 0.88f, teleportAnimationTime / 2).setEaseOutQuart();
            LeanTween.value(gameObject, GlitchUpdate, 0.8f, 0f, teleportAnimationTime / 2).setEaseOutQuart();
            LeanTween.delayedCall(gameObject, teleportAnimationTime / 2, EndAnimation);
        }

        void EndAnimation() {
            // A destroyed glitch component compares equal to null in Unity, so the end sequence is
            // skipped in that case.
            if (glitch == null) return;
            glitch.enabled = false;

            // Parameter "0" gets the count from teleportData.time, and the upper-cased term comes
            // from the message key.
            TimedMessage message = TimeUtils.SecondsToTimedMessage(teleportData.time, true);
            textL10nPrams.SetParameterValue("0", message.valueCount.ToString(), false);
            textLocalize.PrimaryTermModifier = Localize.TermModification.ToUpper;
            textLocalize.SetTerm(message.key);

            LTSeq seq = LeanTween.sequence();

            seq.append(LeanTween.alphaCanvas(screen, 0, .2f));
            seq.append(EndShow);
        }

        void EndShow() {
            screen.gameObject.SetActive(false);
            LeanTween.alphaCanvas(text, 1, .2f);

            // Free teleports keep the offers up until the close button calls ExitTeleport; paid
            // ones exit after infoTime. In both cases the text fades out after infoTime.
            if (teleportData.IsFree) {
                offerTeleportsController.gameObject.SetActive(true);
                offerTeleportsController.StartShowAnimation();
            } else {
                LeanTween.delayedCall(gameObject, infoTime, ExitTeleport);
            }

            LeanTween.delayedCall(gameObject, infoTime, () => { LeanTween.alphaCanvas(text, 0, .2f); });
        }

        void ExitTeleport() {
            screenSystem.gameObject.SetActive(true);
            // The root is hidden and SetTeleportEnded is called only after the screen system
            // finishes fading in.
            LeanTween.alphaCanvas(screenSystem, 1, .2f).setOnComplete(() => {
                root.SetActive(false);
                gamingManager.SetTeleportEnded();
                offerTeleportsController.gameObject.SetActive(true);
            });

            oceanPresenter.Check();
            if (navigationBarVisble) {
                navigationBarPresenter.Visible = true;
            }

            backPressFeature.RemoveListener(this);
            // Reset so the next start records the navigation bar's visibility again.
            teleportCount = 0;

            sceneChanger.UnregisterSurfacingBlocker(this);
        }

        void OnCloseOffenTeleports(Unit unit) {
            ExitTeleport();
        }
    }
}
