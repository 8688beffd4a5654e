/*
 * Provides a serialized asset that maps each TypeReward value to how a lucky-wheel outcome is
 * displayed. Each row stores a small and a big icon sprite-name template, an upper and a lower
 * text with their sizes, and a description string. All of these are exposed read-only. GetByType
 * returns the first row for a reward type, or null when there is none. Unlike the other
 * containers, this class has no CreateAssetMenu attribute, so the asset-menu entry that creates it
 * is not provided here.
 */
using System;
using DrasaRa.Bathyscapher.Model.Gaming.LuckyWheel;
using UnityEngine;



namespace DrasaRa.Bathyscapher.ViewModel.UI
{
    public class LuckyWheelViewModelContainer : ScriptableObject
    {
        /// <summary>
        /// Holds one outcome's display settings. The values are set only through the inspector,
        /// because no setters exist.
        /// </summary>
        [Serializable]
        public class ResourceLuckyWheelOutcome
        {
            [SerializeField]
            private TypeReward type;

            [SerializeField]
            private string iconSpriteNameTemplate;

            /// <summary>
            /// Backs BigIcon; the field's spelling must stay as it is, because Unity matches
            /// serialized data to fields by name.
            /// </summary>
            [SerializeField]
            private string bigIconnSpriteNameTemplate;

            [SerializeField]
            private string upText;

            /// <summary>
            /// The two size fields pair with UpText and DownText; their unit is not set by this
            /// class.
            /// </summary>
            [SerializeField]
            private int upTextSize;

            [SerializeField]
            private string downText;

            [SerializeField]
            private int downTextSize;

            [SerializeField]
            private string description;

            public TypeReward Type
            {
                get
                {
                    return type;
                }
            }

            public string Icon
            {
                get
                {
                    return iconSpriteNameTemplate;
                }
            }

            public string BigIcon
            {
                get
                {
                    return bigIconnSpriteNameTemplate;
                }
            }

            public string UpText
            {
                get
                {
                    return upText;
                }
            }

            public int UpTextSize
            {
                get
                {
                    return upTextSize;
                }
            }

            public string DownText
            {
                get
                {
                    return downText;
                }
            }

            public int DownTextSize
            {
                get
                {
                    return downTextSize;
                }
            }

            public string Description
            {
                get
                {
                    return description;
                }
            }
        }


        /// <summary>
        /// Holds one entry per reward type in practice. Duplicates are allowed, but a later
        /// duplicate is never returned by GetByType.
        /// </summary>
        [SerializeField]
        private ResourceLuckyWheelOutcome[] outcomesData;

        /// <summary>
        /// Compares types with ==, so the first row in array order wins, and an unlisted type
        /// yields null.
        /// </summary>
        public ResourceLuckyWheelOutcome GetByType(TypeReward type)
        {
            foreach (var bd in outcomesData)
            {
                if (bd.Type == type)
                {
                    return bd;
                }
            }

            return null;
        }
    }
}
