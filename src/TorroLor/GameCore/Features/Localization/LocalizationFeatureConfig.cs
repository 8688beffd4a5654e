/*
 * Inspector slot for the Localizator asset that LocalizationFeature reads its texts from.
 */
using UnityEngine;

namespace TorroLor.GameCore.Features.Localization
{
    [System.Serializable]
    public class LocalizationFeatureConfig
    {
        [SerializeField]
        private Localizator localizator;

        internal Localizator Localizator => localizator;
    }
}
