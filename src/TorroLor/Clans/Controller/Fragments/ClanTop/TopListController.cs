using TorroLor.Clans.Model;
using UnityEngine;

namespace TorroLor.Clans.Controller.Fragments.ClanTop
{
    /// <summary>
    /// The list of a clan top; a tapped clan opens its info.
    /// </summary>
    internal class TopListController : MonoBehaviour
    {
        [SerializeField] private Fragment fragment = null;

        internal void OnClanSelected(Clan clan)
        {
            if (clan != null)
            {
                fragment.FragmentsController.ShowClan(clan);
            }
        }
    }
}
