/*
 * ResourceCache that fills an EditableAtlas registered with UICache under the subclass's Key.
 * While loading a bundle it adds the sprites of every asset under the scale-specific atlas folder
 * and logs a warning for each other asset.
 */
using TorroLor.Bundler;
using TorroLor.Resolutor;
using TorroLor.Utils.Scaling;
using System;
using System.Collections;
using UnityEngine;

namespace TorroLor.GameCore.Graphic
{
    public abstract class BaseAtlasCache : ResourceCache
    {
        /// <summary>
        /// Formatted with GraphicScale.FolderName() at load time to give the folder prefix that
        /// IsAtlasAsset matches against.
        /// </summary>
        [SerializeField]
        private string atlasPathTemplate = "Assets/Atlases/{0}";

        protected abstract string Key { get; }
        protected sealed override IScaleSelector Selector => UICache.Instance.TakeSelector(Key);

        private string atlasPath;
        private EditableAtlas atlas;

        protected override void Awake()
        {
            atlas = new EditableAtlas();
            // Registered before base.Awake runs and unregistered in OnDestroy under the same Key.
            UICache.Instance.RegisterAtlas(Key, atlas);
            base.Awake();
        }

        protected virtual void OnDestroy()
        {
            UICache.Instance.UnregisterAtlas(Key);
        }

        protected override IEnumerator LoadResourcesFromBundle(IBundleProxy bundle)
        {
            atlasPath = string.Format(atlasPathTemplate, GraphicScale.FolderName());

            var assetNames = bundle.GetAllAssetNames();
            for (int i = 0; i < assetNames.Length; i++)
            {
                if (IsAtlasAsset(assetNames[i]))
                {
                    // Each atlas asset finishes loading before the next one starts, because the
                    // coroutine yields on it.
                    yield return LoadToAtlas(assetNames[i], bundle);
                }
                else
                {
                    Debug.LogWarning(string.Format("Undefindes asset with name '{0}' in ResourceCache", assetNames[i]));
                }
            }
        }
        
        protected virtual bool IsAtlasAsset(string assetName)
        {
            // Prefix match that ignores case.
            return assetName.StartsWith(atlasPath, StringComparison.InvariantCultureIgnoreCase);
        }

        private IEnumerator LoadToAtlas(string assetName, IBundleProxy bundle)
        {
            var request = bundle.LoadAssetWithSubAssetsAsync<Sprite>(assetName);
            yield return request;
            atlas.AddSprites(request.allAssets);
        }
    }
}
