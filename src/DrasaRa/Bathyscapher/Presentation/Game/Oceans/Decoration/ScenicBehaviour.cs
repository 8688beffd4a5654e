/*
 * A sprite ocean item whose sprite the dispencer swaps. It takes screen data from Zenject and does
 * nothing when its size changes.
 */
using DrasaRa.Common.CameraUtils;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration
{
    public class ScenicBehaviour : SpriteOceanItemBehaviour
    {
        public Sprite Sprite
        {
            get { return IconRender.sprite; }
            set { IconRender.sprite = value; }
        }

        [Inject]
        private void Init(IScreenData screenData)
        {
            this.screenData = screenData;
        }
        
        protected override void OnSizeChanged(Vector2 size) { }
    }
}
