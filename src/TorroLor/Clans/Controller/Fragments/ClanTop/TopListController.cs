using System.Collections.Generic;
using TorroLor.Clans.Model;
using UnityEngine;
using UnityEngine.UI;

namespace TorroLor.Clans.Controller.Fragments.ClanTop
{
    /// <summary>
    /// The list of a clan top, one cell a clan in place order, with the user's clan marked; the
    /// recommendations are the clans offered to join. A tapped clan opens its info.
    /// </summary>
    internal class TopListController : MonoBehaviour
    {
        [SerializeField] private Fragment fragment = null;
        [SerializeField] private ScrollRect scroll = null;
        [SerializeField] private ClanCellController cellPrefab = null;

        private readonly List<ClanCellController> cells = new List<ClanCellController>();
        private TopType shownType;

        /// <summary>
        /// A reply that comes after the list was closed or switched to another type is dropped.
        /// </summary>
        internal void Show(TopType type)
        {
            shownType = type;
            ClanCore core = fragment.FragmentsController.Core;
            if (type == TopType.Recomendations)
            {
                core.GetClans((clans) => SetClans(type, clans), OnLoadFailed);
            }
            else
            {
                core.GetTop(type, (top) => SetClans(type, top.Clans), OnLoadFailed);
            }
        }

        internal void OnClanSelected(Clan clan)
        {
            if (clan != null)
            {
                fragment.FragmentsController.ShowClan(clan);
            }
        }

        private void SetClans(TopType type, List<Clan> clans)
        {
            if (this == null || type != shownType)
            {
                return;
            }
            foreach (ClanCellController cell in cells)
            {
                Destroy(cell.gameObject);
            }
            cells.Clear();
            ClanFullSettings settings = fragment.FragmentsController.Settings;
            for (int i = 0; i < clans.Count; i++)
            {
                bool isUserClan = fragment.FragmentsController.Core.State.IsUserClan(clans[i]);
                ClanCellController cell = Instantiate(cellPrefab, scroll.content, false);
                cell.Inject(this, settings.configuration.ClanIcons, settings.scoreIcon);
                cell.SetData(clans[i], i + 1, isUserClan, false);
                if (isUserClan)
                {
                    cell.ShowUserClanMoveMark();
                }
                cells.Add(cell);
            }
        }

        private void OnLoadFailed(long errorCode, string message)
        {
            Debug.LogFormat("Clan top load failed: {0}; {1}", errorCode, message);
        }
    }
}
