using System.Collections.Generic;
using UnityEngine;

namespace TorroLor.GameCore.Features.BackPress
{
    /// <summary>
    /// Hands the device's back button to the listeners, the last added first, until one handles it.
    /// A press nobody handles leaves the app: OnExit runs, then the app quits. Presses before
    /// Enable are ignored.
    /// </summary>
    public sealed class BackPressFeature : Feature
    {
        private readonly List<IBackPressListener> listeners = new List<IBackPressListener>();
        private bool enabled;

        internal BackPressFeature()
            : base((int)FeaturePriority.BackPress, "BackPress Feature")
        {
        }

        public event Block OnExit;

        public void Enable()
        {
            enabled = true;
        }

        public void AddListener(IBackPressListener listener)
        {
            if (listener != null && !listeners.Contains(listener))
            {
                listeners.Add(listener);
            }
        }

        public void RemoveListener(IBackPressListener listener)
        {
            listeners.Remove(listener);
        }

        protected override void InitProcess(FeaturesInitData initData, Block onSuccess, FailBlock onFail)
        {
            var go = new GameObject("BackPress");
            Object.DontDestroyOnLoad(go);
            go.AddComponent<BackPressBehaviour>().Feature = this;
            Initialized();
            DelegateUtils.SafeInvoke(onSuccess);
        }

        internal void OnBackPressed()
        {
            if (!enabled)
            {
                return;
            }
            for (int i = listeners.Count - 1; i >= 0; i--)
            {
                // A listener may remove itself while handling, so the index is checked again.
                if (i < listeners.Count && listeners[i].OnBackPress())
                {
                    return;
                }
            }
            DelegateUtils.SafeInvoke(OnExit);
            Application.Quit();
        }
    }
}
