using TorroLor.GameCore.Configurations;
using UnityEngine;

namespace TorroLor.Clans.Model
{
    /// <summary>
    /// Asset with the predefined clan or player icons, indexed by PredefinedIcon.Id.
    /// </summary>
    [CreateAssetMenu(menuName = "TorroLor/Clans/Predefined icons", fileName = nameof(PredefinedIconsContainer))]
    public class PredefinedIconsContainer : ScriptableObject
    {
        [SerializeField] private SpritePack[] icons;
        [SerializeField] private SpritePack defaultIcon;

        internal int Count => icons != null ? icons.Length : 0;

        /// <summary>
        /// An index outside the list gives the default icon (an empty pack if none is set).
        /// </summary>
        internal SpritePack GetIconByIndexOrDefault(int index)
        {
            if (icons != null && index >= 0 && index < icons.Length && icons[index] != null)
            {
                return icons[index];
            }
            return defaultIcon ?? new SpritePack();
        }
    }
}
