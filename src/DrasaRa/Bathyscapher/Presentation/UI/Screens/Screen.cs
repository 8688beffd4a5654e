using System.Collections.Generic;
using TorroLor.GameCore;
using TorroLor.GameCore.Features.BackPress;
using DrasaRa.Bathyscapher.ViewModel.UI.Screens;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens
{
    /// <summary>
    /// Base of every screen ScreenSystem queues. ScreenSystem calls PrepareForShowing, Show and
    /// Hide; a subclass calls Showed and Hided when its show or hide animation ends. While shown
    /// the screen listens to the back button, the top screen first.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Screen : MonoBehaviour, IBackPressListener
    {
        protected ScreenSystem screenSystem;

        private RectTransform rectTransform;
        private BackPressFeature backPressFeature;
        private bool hiding;

        public abstract ScreenType Type { get; }

        /// <summary>
        /// A heavy screen covers the whole ocean, which is unloaded while it is open.
        /// </summary>
        public virtual bool IsHeavyScreen { get { return false; } }

        public bool IsShowed { get; private set; }

        public QueueType QueueType { get; private set; }

        public RectTransform RectTransform
        {
            get { return rectTransform ?? (rectTransform = GetComponent<RectTransform>()); }
        }

        protected virtual void Awake()
        {
            backPressFeature = BBGC.Features.GetFeature<BackPressFeature>();
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDestroy()
        {
            backPressFeature.RemoveListener(this);
        }

        public void PrepareForShowing(ScreenSystem screenSystem, QueueType queueType, Dictionary<string, object> data)
        {
            this.screenSystem = screenSystem;
            QueueType = queueType;
            Prepare(data);
        }

        public virtual void Show()
        {
            hiding = false;
            gameObject.SetActive(true);
            // Added last, so it is asked before the screens under it.
            backPressFeature.AddListener(this);
        }

        /// <summary>
        /// remove is true when the screen leaves its queue and false when another screen covers
        /// it; ScreenSystem tells the two apart when Hided reports back.
        /// </summary>
        public virtual void Hide(bool remove)
        {
            hiding = true;
            IsShowed = false;
            backPressFeature.RemoveListener(this);
        }

        protected virtual void Prepare(Dictionary<string, object> data)
        {
        }

        protected virtual void Showed()
        {
            IsShowed = true;
        }

        /// <summary>
        /// A covered screen goes inactive and waits in its queue; a removed one is destroyed by
        /// ScreenSystem. A Show that came before the hide ended keeps the screen active.
        /// </summary>
        protected virtual void Hided()
        {
            if (hiding)
            {
                gameObject.SetActive(false);
            }

            screenSystem.ScreenHided(this);
        }

        protected void CloseCurrentScreen()
        {
            screenSystem.CloseScreen(this);
        }

        /// <summary>
        /// Returns true when the press is used up. By default it closes the screen.
        /// </summary>
        protected virtual bool HandleBackPress()
        {
            CloseCurrentScreen();
            return true;
        }

        bool IBackPressListener.OnBackPress()
        {
            return HandleBackPress();
        }
    }
}
