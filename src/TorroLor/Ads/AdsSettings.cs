/*
 * Serialized inspector field holding the AppLovin SDK key, exposed read-only to the AppLovin
 * module.
 */
using System;

using JetBrains.Annotations;

using UnityEngine;

namespace TorroLor.Ads
{
    /// <summary>
    /// Ads configuration settings.
    /// </summary>
    [Serializable]
    public class AdsSettings
    {
        [UsedImplicitly]
        [SerializeField] private string applovinSdkKey;

        internal string ApplovinKey => applovinSdkKey;
    }
}
