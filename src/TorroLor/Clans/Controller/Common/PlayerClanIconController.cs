using TorroLor.Clans.Model;
using TorroLor.Clans.View.Icons;
using UnityEngine;

namespace TorroLor.Clans.Controller.Common
{
    /// <summary>
    /// The icon of the player's clan (or of the clan a join request waits at) on the landing panel.
    /// </summary>
    internal class PlayerClanIconController : MonoBehaviour
    {
        [SerializeField] private PredefinedIconView iconView = null;

        internal void Show(IState state, PredefinedIconsContainer clanIcons)
        {
            iconView.SetIcon(state.ClanIcon, clanIcons);
        }
    }
}
