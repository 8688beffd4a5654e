using TorroLor;
using TorroLor.Bundler;
using TorroLor.Utils;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes
{
    /// <summary>
    /// Detail presenter that shows its part as a still sprite loaded from the current bundle.
    /// </summary>
    public class StaticDetailPresenter : DetailPresenter
    {
        [SerializeField]
        private Image image;

        [SerializeField]
        private string detailPathTemplate = "Assets/Sprites/Details/{0}.png";

        private BundlerManager bundler;

        private Sprite sprite;

        protected override string DetailPathTemplate => detailPathTemplate;

        private Image Image => image ?? (image = GetComponent<Image>());

        [Inject]
        private void Inject(BundlerManager bundler)
        {
            this.bundler = bundler;
        }

        private void Start()
        {
            started = true;
            UpdateView();
        }

        protected override void LoadFromBundle(string name, Block onComplete)
        {
            if (Disposed)
                return;

            bundler.LoadAsset<Sprite>(Bundle, name, info => OnSpriteLoaded(info, onComplete));
        }

        protected override void SetupView()
        {
            // Does nothing until a sprite has loaded.
            if (sprite == null)
                return;

            Image.sprite = sprite;
            Image.SetNativeSize();
            Rect.sizeDelta = Image.rectTransform.sizeDelta;
        }

        private void OnSpriteLoaded(AssetLoadInfo<Sprite> loadInfo, Block onComplete)
        {
            // A late answer, or one for a replaced bundle, is dropped.
            if (Disposed || loadInfo.bundle != Bundle)
                return;

            sprite = loadInfo.asset;
            DelegateUtils.SafeInvoke(onComplete);
        }
    }
}
