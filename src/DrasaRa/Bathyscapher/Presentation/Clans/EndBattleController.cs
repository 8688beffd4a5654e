/*
 * Fills the final-results rows as clans load. Each clan goes to the row for its 1-based place, and
 * the player's clan also sets the localized text that names the place it took.
 */
using TorroLor.Clans;
using TorroLor.Clans.Events.ClanBattle;
using TorroLor.Clans.Model;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.Clans
{
    public class EndBattleController : MonoBehaviour
    {
        [SerializeField]
        private ClanBattleInfo[] clansInfo;
        [SerializeField]
        private Text tookPlaceText;

        internal void Inject(PredefinedIconsContainer clanIcons)
        {
            for (int i = 0; i < clansInfo.Length; i++)
            {
                clansInfo[i].Inject(clanIcons);
            }
        }

        internal void ResetClans()
        {
            for (int i = 0; i < clansInfo.Length; i++)
            {
                // Placeholder rows cover places whose clans have not loaded yet.
                clansInfo[i].SetCapData();
            }
        }

        internal void OnClanLoaded(int position, Clan clan, ClanData data, bool isPlayerClan)
        {
            CheckForPlaceText(position, isPlayerClan);
            CheckClanInfo(position, clan, data, isPlayerClan);
        }

        private void CheckForPlaceText(int position, bool isPlayerClan)
        {
            if (!isPlayerClan)
            {
                return;
            }
            // The place number fills the localized format string; only the player's clan writes
            // this text.
            tookPlaceText.text = string.Format(ClansLocalization.Get("CLANS_EVENT_CLAN_TOOK_PLACE"), position);
        }

        private void CheckClanInfo(int position, Clan clan, ClanData data, bool isPlayerClan)
        {
            // Positions start at 1, so position 3 fills clansInfo[2]; places that have no row are
            // ignored.
            var index = position - 1;
            //post filtration
            if (index < 0 || index >= clansInfo.Length)
            {
                return;
            }
            var info = clansInfo[index];
            //impossible
            if (info == null)
            {
                return;
            }
            //Feel clan info
            info.SetData(clan, data, isPlayerClan);
        }
    }
}
