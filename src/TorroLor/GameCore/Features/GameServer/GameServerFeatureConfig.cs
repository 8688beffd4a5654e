using UnityEngine;

namespace TorroLor.GameCore.Features.GameServer
{
    /// <summary>
    /// The address of the game server.
    /// </summary>
    [System.Serializable]
    public class GameServerFeatureConfig : FeatureConfig
    {
        [SerializeField]
        private string url;

        internal string Url => url;
    }
}
