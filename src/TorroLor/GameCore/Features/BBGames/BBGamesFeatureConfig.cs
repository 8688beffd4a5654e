using UnityEngine;

namespace TorroLor.GameCore.Features.BBGames
{
    /// <summary>
    /// Where the list of the maker's other games is downloaded from.
    /// </summary>
    [System.Serializable]
    public class BBGamesFeatureConfig
    {
        [SerializeField]
        private string dataUrl;

        internal string DataUrl => dataUrl;
    }
}
