/*
 * Runs the in-battle panel: it passes the clan list to the race track, fills the ranked rows as
 * clans load and shows the time left in the current battle. Inject must run before the other
 * calls, because it hands the core, battle defaults and icons to the track and the rows.
 */
using System.Collections.Generic;
using TorroLor.Clans;
using TorroLor.Clans.Events.ClanBattle;
using TorroLor.Clans.Model;
using TorroLor.Utils;
using DrasaRa.Bathyscapher.Presentation.Clans.BattleRace;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.Clans
{
    public class InBattleController : MonoBehaviour
    {
        [SerializeField]
        private BattleRaceMainController battleRaceController;
        [SerializeField]
        private Text timerText;
        [SerializeField]
        private ClanBattleInfo[] clansInfo;

        internal void Inject(ClanCore clanCore, BattleEvent.Defaults battleDefaults, PredefinedIconsContainer clanIcons)
        {
            battleRaceController.Inject(clanCore, battleDefaults, clanIcons);
            for (int i = 0; i < clansInfo.Length; i++)
            {
                clansInfo[i].Inject(clanIcons);
            }
        }

        internal void ResetClans()
        {
            for (int i = 0; i < clansInfo.Length; i++)
            {
                clansInfo[i].SetCapData();
            }
        }

        internal void SetupClansData(IList<ClanData> clansData)
        {
            //Feel rails and road
            battleRaceController.SetupRoad(clansData);
        }

        internal void OnClanLoaded(int position, Clan clan, ClanData data, bool isPlayerClan)
        {
            // The track matches clans by id, so this runs for every clan, including those whose
            // place has no row.
            battleRaceController.OnClanLoaded(clan);

            // Positions start at 1, so position 1 fills clansInfo[0]; places that have no row are
            // skipped.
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

        internal void UpdateTimer(BattleEvent be, long actualTime)
        {
            var battle = be?.Battle;

            // When there is no battle or the battle is not in process, the timer shows zeros;
            // otherwise it shows the seconds left until EndDate.
            if (battle == null || (!battle.IsOnProcess(actualTime)))
            {
                timerText.text = "00:00:00";
            }
            else
            {
                timerText.text = DateUtils.SecondsToHHMMSS(battle.EndDate - actualTime);
            }
        }
    }
}
