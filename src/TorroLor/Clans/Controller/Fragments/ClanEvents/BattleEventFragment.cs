/*
 * Opening the screen asks the battle event to synchronize and wires the reward button. A tap
 * disables the button until the request answers. Success and failure both re-enable it unless the
 * fragment is already disposed.
 */
using TorroLor.Clans.Events.ClanBattle;
using UnityEngine;
using UnityEngine.UI;

namespace TorroLor.Clans.Controller.Fragments.ClanEvents
{
    /// <summary>
    /// The clan battle screen. Its reward button takes the battle reward of the last battle, and
    /// once that is taken the top reward.
    /// </summary>
    internal class BattleEventFragment : Fragment
    {
        [SerializeField] private Button takeRewardButton = null;

        internal override FragmentKind Kind => FragmentKind.BattleEvent;

        protected BattleEvent BattleEvent => FragmentsController.Core.State.EventsCore.BattleEvent;

        protected override void Start()
        {
            base.Start();
            if (takeRewardButton != null)
            {
                takeRewardButton.onClick.AddListener(TakeReward);
            }
            BattleEvent.SynchronizeBattle(false);
        }

        private void TakeReward()
        {
            Battle battle = BattleEvent.Battle;
            if (battle == null)
            {
                return;
            }
            // The button stays disabled until a callback, so repeated taps cannot send a second
            // request meanwhile.
            takeRewardButton.interactable = false;
            // The first argument is whether this battle's reward was already taken; it picks which
            // reward the request claims.
            BattleEvent.TakeReward(BattleEvent.IsBattleRewardTaken(battle.id), OnRewardTaken, (code, message) =>
            {
                Debug.LogFormat("TakeReward failed: {0}; {1}", code, message);
                OnRewardTaken();
            });
        }

        private void OnRewardTaken()
        {
            if (!Disposed)
            {
                takeRewardButton.interactable = true;
            }
        }
    }
}
