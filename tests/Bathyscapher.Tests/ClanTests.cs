using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Bathyscapher.Host;
using DrasaRa.Bathyscapher.Model;
using DrasaRa.Bathyscapher.Model.Alerting;
using DrasaRa.Bathyscapher.Model.Core;
using DrasaRa.Bathyscapher.Model.Gaming.Chests;
using DrasaRa.Bathyscapher.Presentation.UI.Screens.Shop;
using SimpleJSON;
using TorroLor;
using TorroLor.Clans;
using TorroLor.Clans.Model;
using TorroLor.GameCore;
using TorroLor.GameCore.Features;
using TorroLor.GameCore.Features.CoreDefaults;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Bathyscapher.Tests
{
    [Collection("Game")]
    public class ClanTests
    {
        private readonly GameFixture game;

        public ClanTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void JoinRequestsAreAcceptedOrDeclined()
        {
            var core = OwnClan();
            string accepted = "a" + Guid.NewGuid().ToString("N"), declined = "d" + Guid.NewGuid().ToString("N");
            Post("clan/join", accepted, core.State.Clan.Id);
            Post("clan/join", declined, core.State.Clan.Id);
            game.App.OpenClans();
            Assert.True(Boot.RunUntil(() => { core.CheckCounters(); return core.State.JoinRequestsCount == 2; }, 10f));

            ClanUser[] users = null;
            core.GetIncomingPlayers(u => users = u, null);
            Assert.True(Boot.RunUntil(() => users != null, 10f));
            Assert.Contains(users, u => u.Id == accepted);
            int done = 0;
            bool unknownFailed = false;
            core.PromotePlayer(accepted, () => done++, null);
            core.KickFromClan(declined, () => done++, null);
            core.PromotePlayer("nobody", null, (code, message) => unknownFailed = true);
            Assert.True(Boot.RunUntil(() => done == 2 && unknownFailed, 10f));

            Assert.True(Boot.RunUntil(() => { core.CheckCounters(); return core.State.Clan.GetUser(accepted) != null; }, 10f));
            Assert.Null(core.State.Clan.GetUser(declined));
            Assert.Equal(0, core.State.JoinRequestsCount);
            core.Close();
        }

        [Fact]
        public void AClanMatesMessageCountsAsUnread()
        {
            var core = OwnClan();
            string mate = "m" + Guid.NewGuid().ToString("N");
            Post("clan/join", mate, core.State.Clan.Id);
            bool joined = false;
            core.PromotePlayer(mate, () => joined = true, null);
            Assert.True(Boot.RunUntil(() => joined, 10f));
            long unread = core.State.UnreadedMessageCount;
            int changes = 0;
            Block counted = () => changes++;
            core.State.OnNewMessagesCountChanged += counted;

            Post("message/send", mate, core.State.Clan.Id);
            game.App.OpenClans();
            bool seen = Boot.RunUntil(() => { core.CheckCounters(); return core.State.UnreadedMessageCount == unread + 1; }, 10f);
            core.State.OnNewMessagesCountChanged -= counted;
            core.Close();
            Assert.True(seen);
            Assert.True(changes > 0);
        }

        [Fact]
        public void TheClansBattleDistanceWinsAChestForTheGame()
        {
            var core = OwnClan();
            var tutorial = game.Game.TutorialManager;
            var oxygen = game.Game.GamingManager.State.BathyscapheModule.OxygenStorage;
            if (!tutorial.State.BasicTutorialCompleted)
            {
                tutorial.SkipBaseTutorial();
            }
            var battleEvent = core.State.EventsCore.BattleEvent;
            var shop = game.Game.ShopingManager.State;
            var chests = new ChestTaker(game.Game);
            long shift = game.Server.ClockShift;
            try
            {
                game.Game.AlertingManager.SetListener(chests);
                Assert.True(Boot.RunUntil(() => { battleEvent.SynchronizeBattle(true); return battleEvent.NextBattleTime > 0; }, 10f));
                game.Server.ClockShift += battleEvent.NextBattleTime + 10 - DateTimeOffset.UtcNow.ToUnixTimeSeconds() - shift;
                if (oxygen.IsEmpty)
                {
                    oxygen.ManualPumping(oxygen.baseData.emptyAirCharge);
                }
                game.Run(20f);
                Assert.True(Boot.RunUntil(() =>
                {
                    ((IGameProvider)game.Game).ForceUpdateScore();
                    battleEvent.SynchronizeBattle(true);
                    return battleEvent.HaveBattle && battleEvent.Battle.ClansData.Any(c => c.id == core.State.Clan.Id && c.Score > 0);
                }, 10f));

                game.Server.ClockShift += 13 * 3600;
                Assert.True(Boot.RunUntil(() => { battleEvent.SynchronizeBattle(true); return battleEvent.Battle.FinalBattleDataWasLoaded; }, 10f));
                var hard = shop.HardCurrency;
                long keys = shop.ChestKeys;
                int answers = 0;
                bool again = false;
                battleEvent.TakeReward(false, () => answers++, null);
                battleEvent.TakeReward(true, () => answers++, null);
                Assert.True(Boot.RunUntil(() => answers == 2, 10f));
                battleEvent.TakeReward(false, null, (code, message) => again = true);
                Assert.True(Boot.RunUntil(() => again, 10f));
                Assert.Equal(2, chests.Taken);
                Assert.True(shop.HardCurrency > hard);
                Assert.True(shop.ChestKeys > keys);
            }
            finally
            {
                game.Game.AlertingManager.SetListener(null);
                game.Server.ClockShift = shift;
            }
        }

        [Fact]
        public void TheInviteCardShowsTheRewardAndOpensTheInvites()
        {
            var core = BBGC.Features.Clans().Core;
            var card = new GameObject("InviteFriends");
            card.SetActive(false);
            var controller = card.AddComponent<InviteFriendsController>();
            var reward = card.AddComponent<Text>();
            Boot.Set(controller, "reward", reward);
            var button = card.AddComponent<Button>();
            Boot.Set(controller, "button", button);
            Boot.Container.Inject(controller);
            card.SetActive(true);
            core.Close();

            button.onClick.Invoke();
            Assert.Equal("+" + JSON.Parse(TestData.Text("RENRIREN/referals.json"))["invite_reward"].Value, reward.text);
            Assert.True(core.IsClansShowed);
            core.Close();
            UnityEngine.Object.Destroy(card);
        }

        [Fact]
        public void AClanIsPaidForOnlyWithEnoughHardCurrency()
        {
            IGameAdapter player = game.Game;
            var shop = game.Game.ShopingManager.State;
            player.AddCurrency(10);
            var before = shop.HardCurrency;
            bool paid = false;
            long failure = 0;
            player.PrepareForSpendCurrency(before.value + 1, () => paid = true, (code, message) => failure = code);
            Assert.False(paid);
            Assert.Equal(-200L, failure);

            player.PrepareForSpendCurrency(10, () => player.SpendCurrency(10, PlaceOfSpendResources.CreateClan), null);
            Assert.True(shop.HardCurrency == before - new CurrencyAmount(10));
        }

        // The player as administrator of a private clan of their own (the clan edit screen is not in the source).
        private ClanCore OwnClan()
        {
            var core = BBGC.Features.Clans().Core;
            var player = (IGameAdapter)game.Game;
            if (!core.State.IsUserInClan)
            {
                Post("clan/create", player.PlayerId, null, player.PlayerKey);
            }
            Assert.True(Boot.RunUntil(() => { core.CheckCounters(); return core.State.IsUserInClan; }, 10f));
            return core;
        }

        // A request of another player to the clans server, as their own game would send it.
        private void Post(string path, string playerId, string clanId, string key = "key")
        {
            var body = new JSONObject();
            body["player_id"] = playerId;
            body["player_key"] = key;
            body["clan_id"] = clanId;
            body["title"] = "Deep";
            body["is_public"] = false;
            body["text"] = "help";
            using (var client = new HttpClient())
            {
                client.PostAsync("http://127.0.0.1:" + game.Server.Port + "/clans/" + path, new StringContent(body.ToString(), Encoding.UTF8, "application/json")).Result.Dispose();
            }
        }

        // The chest screen's part: the chest's reward is taken, then the clans are shown again.
        private class ChestTaker : IAlertingListener
        {
            private readonly GameController game;

            public ChestTaker(GameController game)
            {
                this.game = game;
            }

            public int Taken { get; private set; }

            public void NotEnoughHardCurrency(CurrencyAmount needed, Block onSuccess, FailBlock onFail) => onFail.SafeInvoke();

            public void NotEnoughSoftCurrency(CurrencyAmount neededSoftCurrency, CurrencyAmount hardCost, Block onSuccess, Block onSoftPlusHardPurchase, FailBlock onFail) => onFail.SafeInvoke();

            public void TakeChest(IChest chest, Block onSuccess)
            {
                var processor = game.GamingManager.State.Journey.ChestsProcessor;
                processor.CreateReward(chest);
                processor.TakeReward(chest, true);
                Taken++;
                onSuccess.SafeInvoke();
            }
        }
    }
}
