using System.Collections.Generic;
using TorroLor.Resolutor;
using TorroLor.Utils.Scaling;

namespace TorroLor.GameCore.Graphic
{
    /// <summary>
    /// App-wide registry of atlases and scale selectors by key ("core", "game"). Created on first
    /// use, so caches may register from their Awake.
    /// </summary>
    public class UICache
    {
        private static UICache instance;

        private readonly Dictionary<string, EditableAtlas> atlases = new Dictionary<string, EditableAtlas>();
        private readonly Dictionary<string, IScaleSelector> selectors = new Dictionary<string, IScaleSelector>();

        public static UICache Instance => instance ?? (instance = new UICache());

        /// <summary>
        /// Null for a key no cache registered; the atlas fills while its cache loads.
        /// </summary>
        public Atlas TakeAtlas(string key)
        {
            EditableAtlas atlas;
            return atlases.TryGetValue(key, out atlas) ? atlas : null;
        }

        /// <summary>
        /// Null for a key no scaler registered.
        /// </summary>
        public IScaleSelector TakeSelector(string key)
        {
            IScaleSelector selector;
            return selectors.TryGetValue(key, out selector) ? selector : null;
        }

        /// <summary>
        /// A second registration under the same key replaces the first.
        /// </summary>
        public void RegisterAtlas(string key, EditableAtlas atlas)
        {
            atlases[key] = atlas;
        }

        public void UnregisterAtlas(string key)
        {
            atlases.Remove(key);
        }

        internal void RegisterSelector(string key, IScaleSelector selector)
        {
            selectors[key] = selector;
        }

        /// <summary>
        /// Removes the entry only if it is still this selector, so a replaced one can't drop its
        /// successor.
        /// </summary>
        internal void UnregisterSelector(string key, IScaleSelector selector)
        {
            IScaleSelector current;
            if (selectors.TryGetValue(key, out current) && current == selector)
            {
                selectors.Remove(key);
            }
        }
    }
}
