using UnityEngine;

namespace TorroLor.GameCore.Features.Localization
{
    /// <summary>
    /// The asset that turns a localization key into the text of the current language.
    /// </summary>
    public abstract class Localizator : ScriptableObject
    {
        public abstract string Get(string key);

        /// <summary>
        /// For plural and parameter terms: the count fills the term's parameter.
        /// </summary>
        public abstract string Get(string key, long count);
    }
}
