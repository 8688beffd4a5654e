/*
 * Provides an inspector-edited asset, creatable from the asset menu, that stores sprite names for
 * each chest id. Each ResourceChest row holds its id plus the names of the in-ocean sprite
 * template, the border sprite and the left, right and opened door sprites. The properties expose
 * these names read-only. GetById scans the rows in array order and returns the first row whose id
 * matches, or null when no row matches.
 */
using System;
using UnityEngine;


namespace DrasaRa.Bathyscapher.ViewModel.UI
{
    [CreateAssetMenu(menuName = "ChestResources", fileName = "ChestResources")]
    public class ChestsContainer : ScriptableObject
    {
        /// <summary>
        /// Holds one chest's id and sprite names. The values are only set through Unity
        /// serialization, because no setters exist.
        /// </summary>
        [Serializable]
        public class ResourceChest
        {
            [SerializeField]
            private int id;

            [SerializeField]
            private string inOceanSpriteNameTemplate;

            [SerializeField]
            private string borderSpriteName;

            [SerializeField]
            private string leftDoorSpriteName;

            [SerializeField]
            private string rightDoorSpriteName;

            [SerializeField]
            private string openedDoorSpriteName;

            public int Id
            {
                get
                {
                    return id;
                }
            }

            /// <summary>
            /// Returns the stored template string as-is; this class does not fill it in.
            /// </summary>
            public string inOcean
            {
                get
                {
                    return inOceanSpriteNameTemplate;
                }
            }

            public string BorderSpriteName
            {
                get
                {
                    return borderSpriteName;
                }
            }

            public string LeftDoorSpriteName
            {
                get
                {
                    return leftDoorSpriteName;
                }
            }

            public string RightDoorSpriteName
            {
                get
                {
                    return rightDoorSpriteName;
                }
            }

            public string OpenedDoorSpriteName
            {
                get
                {
                    return openedDoorSpriteName;
                }
            }
        }

        /// <summary>
        /// The array order matters: if two rows share an id, only the earlier one can ever be
        /// returned.
        /// </summary>
        [SerializeField]
        private ResourceChest[] chestsData;

        /// <summary>
        /// Performs a linear search, so lookup cost grows with the number of rows. Callers must
        /// handle a null result for an unknown id.
        /// </summary>
        public ResourceChest GetById(int id)
        {
            foreach (var bd in chestsData)
            {
                if (bd.Id == id)
                {
                    return bd;
                }
            }

            return null;
        }
    }
}
