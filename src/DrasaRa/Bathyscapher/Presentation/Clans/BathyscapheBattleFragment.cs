using System.Collections.Generic;
using TorroLor;
using TorroLor.Clans;
using TorroLor.Clans.Controller.Fragments.ClanEvents;
using TorroLor.Clans.Events.ClanBattle;
using TorroLor.Clans.Model;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.Clans
{
    /// <summary>
    /// The game's clan battle screen: the battle fragment with the standings of the clans taking
    /// part. Picking a clan in the standings opens its info.
    /// </summary>
    internal class BathyscapheBattleFragment : BattleEventFragment
    {
        [SerializeField]
        private ClanTopController top;

        private ClanCore Core => FragmentsController.Core;

        protected override void Start()
        {
            var settings = FragmentsController.Settings;
            top.Inject(Core, settings.parameters.battleEvent, settings.configuration.ClanIcons, this);
            // Every synchronization, the one the base starts included, reloads the standings.
            BattleEvent.OnSynchronizeFinished += OnSynchronizeFinished;

            base.Start();
            LoadRatingData();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (FragmentsController != null)
            {
                BattleEvent.OnSynchronizeFinished -= OnSynchronizeFinished;
            }
        }

        internal void OpenClanFragment(Clan clan)
        {
            if (clan != null)
            {
                FragmentsController.ShowClan(clan);
            }
        }

        private void OnSynchronizeFinished()
        {
            if (Disposed)
            {
                return;
            }

            if (BattleEvent.IsSynchronizeSuccess)
            {
                LoadRatingData();
            }
            else
            {
                ShowError(() => BattleEvent.SynchronizeBattle(true));
            }
        }

        private void LoadRatingData()
        {
            IList<ClanData> clansData = BattleEvent.Battle?.ClansData;
            if (clansData == null || clansData.Count == 0)
            {
                top.Hide();
                return;
            }

            top.Show();
            top.SetupClansData(clansData);
            for (int i = 0; i < clansData.Count; i++)
            {
                // Positions are 1-based: the first clan in the standings is position 1.
                LoadClan(i + 1, clansData[i]);
            }
        }

        private void LoadClan(int position, ClanData data)
        {
            if (data == null)
            {
                return;
            }

            // The player's own clan comes from local state; the others load in any order, and the
            // position keeps each in its slot.
            if (Core.State.IsUserClan(data.id))
            {
                top.OnClanLoaded(position, Core.State.Clan, data, true);
                return;
            }

            Block<Clan> success = clan =>
            {
                if (!Disposed)
                {
                    top.OnClanLoaded(position, clan, data, false);
                }
            };
            FailBlock fail = (code, message) => Debug.LogWarning(string.Format("LoadClan: {0}; {1}", code, message));
            Core.State.ClanCache.LoadClanAsync(data.id, false, success, fail);
        }
    }
}
