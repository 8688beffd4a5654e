/*
 * Drives a clan ranking screen. Inject hands the icons to the race view and to every entry of the
 * list and the podium. Each loaded clan goes to the race view and, by its 1-based position, into
 * both arrays. Choosing a clan in the list opens it through the stored fragment; podium entries
 * are not subscribed. Show and Hide toggle the whole GameObject.
 */
namespace DrasaRa.Bathyscapher.Presentation.Clans {
    using System.Collections.Generic;
    using TorroLor.Clans;
    using TorroLor.Clans.Events.ClanBattle;
    using TorroLor.Clans.Model;
    using DrasaRa.Bathyscapher.Presentation.Clans.BattleRace;
    using UnityEngine;

    public class ClanTopController : MonoBehaviour {

        [SerializeField]
        private ClanBattleInfo[] clansList;

        [SerializeField]
        private ClanBattleInfo[] clansPodium;

        [SerializeField]
        private BattleRaceMainController raceControl;

        /// <summary>
        /// Set only by Inject, so Inject must run before any clan is selected.
        /// </summary>
        private BathyscapheBattleFragment fragment;

        internal void Inject(ClanCore core, BattleEvent.Defaults battleDefaults,
            PredefinedIconsContainer clanIcons, BathyscapheBattleFragment fragment) {
            this.fragment = fragment;
            this.raceControl.Inject(core, battleDefaults, clanIcons);
            for (var i = 0; i < this.clansList.Length; i++) {
                this.clansList[i].Inject(clanIcons);
            }

            for (var i = 0; i < this.clansPodium.Length; i++) {
                this.clansPodium[i].Inject(clanIcons);
            }
        }

        /// <summary>
        /// Only clansList is subscribed here, and OnDestroy below removes the same handlers.
        /// </summary>
        private void Start() {
            foreach (var clan in clansList) {
                clan.onClanSelected += this.OnClanSelected;
            }
        }

        private void OnDestroy() {
            foreach (var clan in clansList) {
                clan.onClanSelected -= this.OnClanSelected;
            }
        }

        internal void Show() {
            this.gameObject.SetActive(true);
        }

        internal void Hide() {
            this.gameObject.SetActive(false);
        }

        internal void SetupClansData(IList<ClanData> clansData) {
            this.raceControl.SetupRoad(clansData);
        }

        internal void OnClanLoaded(int position, Clan clan, ClanData data, bool isPlayerClan) {
            this.raceControl.OnClanLoaded(clan);
            this.SetupClanInInfo(this.clansList, position, clan, data, isPlayerClan);
            this.SetupClanInInfo(this.clansPodium, position, clan, data, isPlayerClan);
        }

        /// <summary>
        /// Position is 1-based: position 1 fills index 0. In a list of length 3, position 4 gives
        /// index 3 and is skipped, so positions outside a list are ignored instead of throwing.
        /// </summary>
        private void SetupClanInInfo(ClanBattleInfo[] list,
            int position, Clan clan, ClanData data, bool isPlayerClan) {
            var pos = position - 1;
            if (pos < 0 || pos >= list.Length) {
                return;
            }

            var posBarInfo = list[pos];
            posBarInfo.SetData(clan, data, isPlayerClan);
        }

        private void OnClanSelected(Clan clan) {
            this.fragment.OpenClanFragment(clan);
        }
    }
}
