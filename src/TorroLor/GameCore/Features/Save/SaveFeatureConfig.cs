/*
 * Holds the inspector-set salt that SaveFeature mixes into save hashes.
 */
using UnityEngine;

namespace TorroLor.GameCore.Features.Save
{
    [System.Serializable]
    public class SaveFeatureConfig
    {
        [SerializeField]
        private string salt;

        internal string Salt => salt;
    }
}
