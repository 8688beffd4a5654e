/*
 * Previews a bathyscaphe chosen through SetBathyscaphe and tints it by ownership. It uses
 * nullColor when none is set, openedColor when it is the module's current bathyscaphe or one of
 * its old ones, and closedColor otherwise. Load start and finish are passed to the serialized
 * loader. Init is empty, so the preview makes no subscriptions and only recolours when
 * SetBathyscaphe or ResetColor is called.
 */
using DrasaRa.Bathyscapher.Model.Gaming;
using UnityEngine;
using Zenject;
using DrasaRa.Common;

namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes
{
    public sealed class PreviewBathyscapheController : BathyscapheController
    {
        [SerializeField]
        private BathyscapheColorizer colorizer;

        [SerializeField]
        private BathyscapheLoader loader;

        private BathyscapheModule module;

        [SerializeField]
        private Color nullColor = ColorUtils.FromHex(0xFFFFFF00);

        [SerializeField]
        private Color openedColor = Color.white;

        [SerializeField]
        private Color closedColor = Color.black;

        public BathyscapheColorizer Colorizer => colorizer;

        public Color OpenedColor => openedColor;

        /// <summary>
        /// Exposes the root field declared by BathyscapheController.
        /// </summary>
        public RectTransform Root { get { return root; } }
        [Inject]
        private void Inject(IGamingManager gaming)
        {
            module = gaming.State.BathyscapheModule;
        }

        public override void Init()
        {
        }

        public void SetBathyscaphe(Bathyscaphe bathyscaphe)
        {
            // Recolours at once so the tint never shows the previous bathyscaphe's state.
            Bathyscaphe = bathyscaphe;
            ResetColor();
        }

        public Color GetCurrentColor()
        {
            if (Bathyscaphe == null)
            {
                return nullColor;
            }

            if (module.Bathyscaphe == Bathyscaphe)
            {
                return openedColor;
            }

            // Bathyscaphes the player had before count as opened, the same as the current one.
            if (module.OldBathyscaphes.Contains(Bathyscaphe))
            {
                return openedColor;
            }
            
            return closedColor;
        }

        public void ResetColor()
        {
            colorizer.Color = GetCurrentColor();
        }

        protected override void OnBathyscapheLoadStarted()
        {
            loader.StartLoading();
        }

        protected override void OnBathyscapheLoadFinished()
        {
            loader.EndLoading();
        }
    }
}
