using System.Collections.Generic;
using TorroLor.Clans;
using TorroLor.Clans.Controller.Fragments.ClanEvents;
using TorroLor.Clans.Events.ClanBattle;
using TorroLor.Clans.Model;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.Clans
{
    /// <summary>
    /// The game's clan battle screen: the race and standings of the battle, or the leaders while
    /// there is no battle data. A tapped clan opens its info.
    /// </summary>
    internal class BathyscapheBattleFragment : BattleEventFragment
    {
        [SerializeField]
        private ClanTopController clanTop;
        [SerializeField]
        private LeadersController leaders;

        protected override void Start()
        {
            base.Start();
            ClanFullSettings settings = FragmentsController.Settings;
            clanTop.Inject(FragmentsController.Core, settings.parameters.battleEvent, settings.configuration.ClanIcons, this);
            BattleEvent.OnSynchronizeFinished += ShowBattle;
            ShowBattle();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (FragmentsController != null)
            {
                BattleEvent.OnSynchronizeFinished -= ShowBattle;
            }
        }

        internal void OpenClanFragment(Clan clan)
        {
            if (clan != null)
            {
                FragmentsController.ShowClan(clan);
            }
        }

        private void ShowBattle()
        {
            IList<ClanData> clansData = BattleEvent.Battle?.ClansData;
            if (clansData == null || clansData.Count == 0)
            {
                clanTop.Hide();
                leaders.Show();
                return;
            }
            leaders.Hide();
            clanTop.Show();
            clanTop.SetupClansData(clansData);
            for (int i = 0; i < clansData.Count; i++)
            {
                LoadClan(i + 1, clansData[i]);
            }
        }

        private void LoadClan(int position, ClanData data)
        {
            IState state = FragmentsController.Core.State;
            if (state.IsUserClan(data.id))
            {
                clanTop.OnClanLoaded(position, state.Clan, data, true);
                return;
            }
            state.ClanCache.LoadClanAsync(data.id, false, (clan) =>
            {
                if (!Disposed)
                {
                    clanTop.OnClanLoaded(position, clan, data, false);
                }
            }, (code, message) => Debug.LogWarning(string.Format("LoadClan: {0}; {1}", code, message)));
        }
    }
}
