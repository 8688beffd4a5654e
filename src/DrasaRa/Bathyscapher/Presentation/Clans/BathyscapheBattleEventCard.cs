/*
 * Runs a clan-battle event card that shows one of three panels (countdown, in-battle race or final
 * results) according to the card's state, and sets the card's layout height to match. After
 * injection, the in-battle and end panels receive the core, the battle defaults and the clan
 * icons. When rating data starts loading, both panels are reset; then the clan list and each
 * loaded clan are passed on to them. Each tick passes the chronometer's time to the countdown and
 * in-battle timers.
 */
using System.Collections.Generic;
using TorroLor;
using TorroLor.Clans.Events.ClanBattle;
using TorroLor.Clans.Model;
using TorroLor.Clans.View.Events;
using TorroLor.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.Clans
{
    [RequireComponent(typeof(LayoutElement))]
    public class BathyscapheBattleEventCard : BattleEventCard
    {
        [SerializeField]
        private CountDownBattleController countDown;
        [SerializeField]
        private InBattleController inBattle;
        [SerializeField]
        private EndBattleController endBattle;

        [SerializeField]
        private Button[] openEventButtons;

        [SerializeField]
        private float countDownHeight = 56f;
        [SerializeField]
        private float inBattleHeight = 112f;
        [SerializeField]
        private float endBattleHeight = 112f;

        private LayoutElement mLayout;

        /// <summary>
        /// The component is fetched once and cached; RequireComponent keeps a LayoutElement on the
        /// object.
        /// </summary>
        protected LayoutElement Layout
            => mLayout ?? (mLayout = GetComponent<LayoutElement>());

        protected override void Awake()
        {
            base.Awake();

            for (int i = 0; i < openEventButtons.Length; i++)
            {
                // Every listed button opens the same battle view, so several hit areas on the card
                // share one action.
                openEventButtons[i].onClick.AddListener(OpenBattle);
            }
        }

        protected override void OnInjectFinish()
        {
            base.OnInjectFinish();

            inBattle.Inject(Core, Settings.parameters.battleEvent, Settings.configuration.ClanIcons);
            endBattle.Inject(Settings.configuration.ClanIcons);
        }

        /// <summary>
        /// Battle data is requested again only while the card is ending a battle and the final
        /// results have not arrived; in any other state, or with no event or battle, nothing
        /// happens.
        /// </summary>
        internal override void ExternalCheck()
        {
            if (State != CardState.EndingBattle)
            {
                return;
            }

            if (BattleEvent == null || BattleEvent.Battle == null)
            {
                return;
            }

            if (BattleEvent.Battle.FinalBattleDataWasLoaded)
            {
                return;
            }

            BattleEvent?.SynchronizeBattle(true);
        }

        protected override void OnStateChanged()
        {
            base.OnStateChanged();

            // Any state not listed below keeps height 0 and, by the SetActive conditions that
            // follow, hides all three panels. The switch and those conditions must name the same
            // states; for example, WaitBattle gives a height of 56 and shows only the countdown
            // panel.
            var targetHeight = 0f;
            switch (State)
            {
                case CardState.CountDown:
                case CardState.WaitBattle:
                    targetHeight = countDownHeight;
                    break;
                case CardState.InBattle:
                case CardState.EndingBattle:
                    targetHeight = inBattleHeight;
                    break;
                case CardState.EndBattle:
                    targetHeight = endBattleHeight;
                    break;
            }
            countDown.gameObject.SetActive(
                State == CardState.CountDown
                || State == CardState.WaitBattle);
            inBattle.gameObject.SetActive(
                State == CardState.InBattle
                || State == CardState.EndingBattle);
            endBattle.gameObject.SetActive(State == CardState.EndBattle);
            Layout.minHeight = targetHeight;
        }

        protected override void OnStartLoadingRatingData()
        {
            // Both panels switch to placeholder rows before new rating data arrives, so clans from
            // earlier data are not shown while loading.
            inBattle.ResetClans();
            endBattle.ResetClans();
        }

        protected override void SetupClansData(IList<ClanData> clansData)
        {
            // Only the in-battle panel takes the full list; the end panel is filled one clan at a
            // time through OnClanLoaded.
            inBattle.SetupClansData(clansData);
        }

        protected override void OnClanLoaded(int position, Clan inClan, ClanData data)
        {
            // A clan counts as the player's only if it is non-null, the user is in a clan and the
            // ids match. In that case the rows get the clan object held in Core.State instead of
            // the loaded one.
            var isPlayerClan = inClan != null;
            isPlayerClan = isPlayerClan && Core.State.IsUserInClan;
            isPlayerClan = isPlayerClan && string.Equals(Core.State.Clan.Id, inClan.Id);
            var clan = isPlayerClan ? Core.State.Clan : inClan;

            inBattle.OnClanLoaded(position, clan, data, isPlayerClan);
            endBattle.OnClanLoaded(position, clan, data, isPlayerClan);
        }

        protected override void OnTick()
        {
            base.OnTick();
            var actualTime = Chronometer.ActualTime;
            countDown.UpdateTime(BattleEvent, actualTime);
            inBattle.UpdateTimer(BattleEvent, actualTime);
        }
    }
}
