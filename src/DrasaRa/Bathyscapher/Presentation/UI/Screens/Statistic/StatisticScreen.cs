/*
 * Shows the statistics panel for the bathyscaphe held by the gaming state's module and fades the
 * screen's canvas group in and out. Zenject supplies the module, Prepare may set the new-mark flag
 * from the screen data, and Start hands both to the statistic controller. The flag therefore
 * reaches the controller only if Prepare has run before Start. A close request from the controller
 * closes the current screen through the subscription made in Awake and released in OnDestroy.
 */
using System;
using System.Collections.Generic;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes;
using DrasaRa.Bathyscapher.Presentation.UI.GameScene.Statistic;
using DrasaRa.Bathyscapher.ViewModel.UI.Screens;
using UniRx;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Statistic
{
    [RequireComponent(typeof(CanvasGroup))]
    public class StatisticScreen : Screen
    {
        public const string showNewMarkKey = "show_new_mark";

        [SerializeField] private BathyscapheController bathyscapheController;
        [SerializeField] private BathyscapheStatisticController stat;

        public float animationTime = 0.2f;

        private BathyscapheModule bathyscapheModule;
        private IDisposable subscription;
        private CanvasGroup canvasGroup;
        private bool showNewMark;

        public override ScreenType Type => ScreenType.Statistic;
        public override bool IsHeavyScreen => true;

        [Inject]
        private void Inject(IGamingManager gaming)
        {
            bathyscapheModule = gaming.State.BathyscapheModule;
        }

        protected override void Awake()
        {
            base.Awake();
            canvasGroup = GetComponent<CanvasGroup>();
            subscription = stat.OnCloseRequested.Subscribe(Close);
        }

        protected override void Start()
        {
            base.Start();
            stat.SetInfo(new BathyscapheInfo(bathyscapheModule.Bathyscaphe, bathyscapheModule), null, showNewMark: showNewMark);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            RxUtils.SafeUnsubscribe(ref subscription);
        }

        public override void Show()
        {
            base.Show();
            // Alpha is reset first so every fade starts from fully transparent, even when an
            // earlier hide fade did not finish.
            canvasGroup.alpha = 0;
            LeanTween.alphaCanvas(canvasGroup, 1, animationTime).setOnComplete(Showed);
        }

        public override void Hide(bool remove)
        {
            base.Hide(remove);
            LeanTween.alphaCanvas(canvasGroup, 0, animationTime).setOnComplete(Hided);
        }

        protected override void Prepare(Dictionary<string, object> data)
        {
            // Null data leaves the flag unchanged, which is false unless an earlier call set it.
            if (data == null) return;
            // Non-null data must hold this key with a boxed bool: a missing key throws
            // KeyNotFoundException and any other type throws InvalidCastException.
            showNewMark = (bool)data[showNewMarkKey];
        }

        private void Close(Null @null)
        {
            CloseCurrentScreen();
        }
    }
}
