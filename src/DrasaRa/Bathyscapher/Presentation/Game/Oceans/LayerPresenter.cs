using System;
using System.Collections.Generic;
using DrasaRa.Bathyscapher.ViewModel.Game.Oceans;
using DrasaRa.Common.CameraUtils;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans
{
    /// <summary>
    /// Parallax layer: lays its sprites in a row across the screen with random gaps between
    /// minDistance and maxDistance and scrolls them left at the layer speed while the ocean moves.
    /// </summary>
    public class LayerPresenter : MonoBehaviour
    {
        [NonSerialized]
        public OceanLayer data;

        private readonly List<Sprite> sprites = new List<Sprite>();
        private readonly List<LayerItemPresenter> items = new List<LayerItemPresenter>();

        private IScreenData screenData;
        private Material spriteMaterial;
        private float speedFactor = 1f;
        private float nextGap;
        private bool isSetup;

        public Material SpriteMaterial
        {
            set
            {
                spriteMaterial = value;
                foreach (var item in items)
                {
                    item.Material = value;
                }
            }
        }

        public bool OnMove { get; set; }

        [Inject]
        private void Inject(IScreenData screenData)
        {
            this.screenData = screenData;
        }

        public void AddSprite(Sprite sprite)
        {
            if (sprite != null)
            {
                sprites.Add(sprite);
            }
        }

        public void Setup()
        {
            // Without data or sprites the layer stays empty.
            if (data == null || sprites.Count == 0)
            {
                return;
            }

            isSetup = true;
            // The first sprite starts at the left edge, so the row covers the screen at once.
            Fill(0f);
        }

        public void Reset()
        {
            isSetup = false;
            // Sprites are dropped too; AddSprite must be called again before Setup.
            foreach (var item in items)
            {
                Destroy(item.gameObject);
            }

            items.Clear();
            sprites.Clear();
        }

        public void ChangeSpeed(float value)
        {
            speedFactor = value;
        }

        private void Update()
        {
            if (!isSetup || !OnMove)
            {
                return;
            }

            float shift = data.speed * speedFactor * Time.deltaTime;
            for (int i = items.Count - 1; i >= 0; i--)
            {
                var item = items[i];
                var pos = item.transform.localPosition;
                pos.x -= shift;
                item.transform.localPosition = pos;

                // Fully past the left edge: the item is dropped.
                if (pos.x + item.Width < 0f)
                {
                    Destroy(item.gameObject);
                    items.RemoveAt(i);
                }
            }

            float next = 0f;
            if (items.Count > 0)
            {
                var last = items[items.Count - 1];
                next = last.transform.localPosition.x + last.Width + nextGap;
            }

            Fill(next);
        }

        private void Fill(float x)
        {
            // Adds sprites until the row reaches past the right edge of the screen.
            float right = screenData.ScreenSize.x;
            while (x <= right)
            {
                var item = new GameObject("LayerItem").AddComponent<LayerItemPresenter>();
                item.transform.SetParent(transform, false);
                item.Sprite = sprites[UnityEngine.Random.Range(0, sprites.Count)];
                item.Material = spriteMaterial;
                item.transform.localPosition = new Vector3(x, data.patch, 0f);
                items.Add(item);

                // The gap after each sprite is rolled once, when the sprite is placed.
                nextGap = UnityEngine.Random.Range(data.minDistance, data.maxDistance);
                float step = item.Width + nextGap;
                if (step <= 0f)
                {
                    break;
                }

                x += step;
            }
        }
    }
}
