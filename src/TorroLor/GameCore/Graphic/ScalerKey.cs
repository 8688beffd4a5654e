using System;
using TorroLor.Resolutor;
using TorroLor.Utils.Scaling;
using UnityEngine;

namespace TorroLor.GameCore.Graphic
{
    /// <summary>
    /// Scale selector registered in UICache under Key. The scale is the screen's short side over
    /// baseSize: 1080 px over 360 gives 3, so x3 graphics; the step is kept between x2 and x5.
    /// </summary>
    public abstract class ScalerKey : MonoBehaviour, IScaleSelector
    {
        [SerializeField]
        private float baseSize = 360f;

        protected abstract string Key { get; }

        public Scale GraphicScale { get; private set; }
        public float CurrentScale { get; private set; }

        protected virtual void Awake()
        {
            DetectScale();
            UICache.Instance.RegisterSelector(Key, this);
        }

        protected virtual void OnDestroy()
        {
            UICache.Instance.UnregisterSelector(Key, this);
        }

        public void DetectScale()
        {
            CurrentScale = Math.Min(Screen.width, Screen.height) / baseSize;
            var step = (int)Math.Round(CurrentScale);
            GraphicScale = (Scale)Math.Max((int)Scale.x2, Math.Min((int)Scale.x5, step));
        }
    }
}
