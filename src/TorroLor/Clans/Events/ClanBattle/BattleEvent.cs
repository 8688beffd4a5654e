using System.Collections.Generic;
using TorroLor.Chronometer;
using TorroLor.Clans.Networking;
using TorroLor.GameCore.Networking;
using SimpleJSON;

namespace TorroLor.Clans.Events.ClanBattle
{
    /// <summary>
    /// The clan battle as the server schedules it: the current or last battle, whether the
    /// player's clan fights in it, and when the next one starts. After a battle the player's clan
    /// earns a reward by its place in the battle, and one by its place in the clan top; each is
    /// taken once (the server agrees), then handed to the game.
    /// </summary>
    public class BattleEvent : ClanEvent
    {
        /// <summary>
        /// Unforced synchronizations closer together than this (seconds) are skipped.
        /// </summary>
        private const long synchronizeInterval = 10;

        private readonly ClanCore core;
        private readonly HashSet<long> battleRewardsTaken = new HashSet<long>();
        private readonly HashSet<long> topRewardsTaken = new HashSet<long>();
        private bool invalidated = true;
        private bool synchronizing;
        private long lastSynchronizeTime;

        internal BattleEvent(ClanCore core)
        {
            this.core = core;
        }

        public event Block OnSynchronizeFinished;

        public override EventType EventType => EventType.Battle;

        public Battle Battle { get; private set; }
        public bool IsSynchronizeSuccess { get; private set; }
        public bool HaveBattle { get; private set; }
        public long NextBattleTime { get; private set; }

        public void Invalidate()
        {
            invalidated = true;
            SynchronizeBattle(false);
        }

        /// <summary>
        /// OnSynchronizeFinished follows every synchronization that is sent, failed or not.
        /// </summary>
        public void SynchronizeBattle(bool force)
        {
            if (synchronizing || !force && !invalidated && TimeModule.ActualTime - lastSynchronizeTime < synchronizeInterval)
            {
                return;
            }
            synchronizing = true;
            core.Send("battle/get", new JSONObject(), new SyncConverter(this), (code, message) => Finish(false));
        }

        /// <summary>
        /// Taken once known taken here or by the server, and also when the player's clan has no
        /// place in that battle (nothing to take).
        /// </summary>
        public bool IsBattleRewardTaken(long battleId)
        {
            return battleRewardsTaken.Contains(battleId) || Battle != null && Battle.id == battleId && UserPlace() == 0;
        }

        public bool IsTopRewardTaken(long battleId)
        {
            return topRewardsTaken.Contains(battleId);
        }

        public bool CanTakeTopReward()
        {
            return Battle != null && Battle.TopPlace > 0;
        }

        /// <summary>
        /// Takes the battle reward (or with top the top reward) of the last battle once its final
        /// standings are loaded, and gives it to the game by place.
        /// </summary>
        public void TakeReward(bool top, Block onSuccess, FailBlock onFail)
        {
            Battle battle = Battle;
            int place = battle == null ? 0 : top ? battle.TopPlace : UserPlace();
            if (place == 0 || !battle.FinalBattleDataWasLoaded || (top ? IsTopRewardTaken(battle.id) : IsBattleRewardTaken(battle.id)))
            {
                DelegateUtils.SafeInvoke(onFail, DataConverter<NetworkSuccessAnswer>.WrongAnswerCode, "No reward to take");
                return;
            }
            JSONObject parameters = new JSONObject();
            parameters["battle_id"] = battle.id;
            parameters["kind"] = top ? "top" : "battle";
            core.Send("battle/reward", parameters, new SuccessResponceConverter((answer) =>
            {
                (top ? topRewardsTaken : battleRewardsTaken).Add(battle.id);
                if (!answer.IsSuccess)
                {
                    DelegateUtils.SafeInvoke(onFail, DataConverter<NetworkSuccessAnswer>.WrongAnswerCode, "Reward already taken");
                    return;
                }
                if (top)
                {
                    core.State.Game.GiveClanTopReward(place);
                }
                else
                {
                    core.State.Game.GiveClanBattleReward(place);
                }
                DelegateUtils.SafeInvoke(onSuccess);
            }, "taken"), onFail);
        }

        internal void WriteTo(JSONNode node)
        {
            JSONArray battle = new JSONArray(), top = new JSONArray();
            foreach (long id in battleRewardsTaken)
            {
                battle.Add(id);
            }
            foreach (long id in topRewardsTaken)
            {
                top.Add(id);
            }
            node["battle_rewards"] = battle;
            node["top_rewards"] = top;
        }

        internal void ReadFrom(JSONNode node)
        {
            foreach (JSONNode id in node["battle_rewards"].Children)
            {
                battleRewardsTaken.Add(id.AsLong);
            }
            foreach (JSONNode id in node["top_rewards"].Children)
            {
                topRewardsTaken.Add(id.AsLong);
            }
        }

        private int UserPlace()
        {
            return core.State.IsUserInClan ? Battle.PlaceOf(core.State.Clan.Id) : 0;
        }

        private void Apply(JSONNode data)
        {
            Battle = data["battle"].Tag == JSONNodeType.Object ? new Battle(data["battle"]) : null;
            HaveBattle = data["have_battle"].AsBool;
            NextBattleTime = data["next_battle_time"].AsLong;
            if (Battle != null && data["battle_reward_taken"].AsBool)
            {
                battleRewardsTaken.Add(Battle.id);
            }
            if (Battle != null && data["top_reward_taken"].AsBool)
            {
                topRewardsTaken.Add(Battle.id);
            }
            invalidated = false;
            lastSynchronizeTime = TimeModule.ActualTime;
        }

        private void Finish(bool success)
        {
            synchronizing = false;
            IsSynchronizeSuccess = success;
            DelegateUtils.SafeInvoke(OnSynchronizeFinished);
        }

        /// <summary>
        /// Battle defaults from the clan params file: free-form numbers under "additional".
        /// </summary>
        public class Defaults
        {
            private readonly JSONNode additional;

            internal Defaults(JSONNode node)
            {
                additional = node != null ? node["additional"] : null;
            }

            public float GetAdditionalFloat(string key, float defaultValue)
            {
                JSONNode value = additional != null ? additional[key] : null;
                return value != null ? value.AsFloat : defaultValue;
            }
        }

        private class SyncConverter : DataConverter<BattleEvent>
        {
            internal SyncConverter(BattleEvent battleEvent) : base((instance) => instance.Finish(true), null, battleEvent)
            {
            }

            protected override bool Convert(ref BattleEvent instance, JSONNode data)
            {
                instance.Apply(data);
                return true;
            }
        }
    }
}
