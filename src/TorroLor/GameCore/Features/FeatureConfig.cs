using System;
using UnityEngine;

namespace TorroLor.GameCore.Features
{
    /// <summary>
    /// Inspector settings shared by the feature configs: an optional feature is added to the
    /// storage only when its config is enabled.
    /// </summary>
    [Serializable]
    public abstract class FeatureConfig
    {
        [SerializeField]
        private bool enabled = true;

        public bool Enabled => enabled;
    }
}
