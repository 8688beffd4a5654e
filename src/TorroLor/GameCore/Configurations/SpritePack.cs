using System;
using UnityEngine;

namespace TorroLor.GameCore.Configurations
{
    /// <summary>
    /// The same icon in two sizes, for lists (small) and headers (big).
    /// </summary>
    [Serializable]
    public class SpritePack
    {
        [SerializeField]
        private Sprite bigIcon;
        [SerializeField]
        private Sprite smallIcon;

        public Sprite BigIcon => bigIcon;
        public Sprite SmallIcon => smallIcon;
    }
}
