/*
 * Runs the clan feature end to end against the fixture's local clans server. Each test first puts
 * the player into a known state through OwnClan or Core. It then drives the real fragments or
 * ClanCore calls and waits with Boot.RunUntil for state or server replies. Other players exist
 * only as random ids that Post sends raw JSON requests for. Open plants a freshly made screen
 * prefab in the clan configuration's fragments asset and Close removes it, so a test that opens a
 * screen calls Close in its finally. The tests also restore the server log, clock shift and
 * alerting listener they change.
 */
using System;
using System.Collections.Concurrent;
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
using TorroLor.Clans.Controller.Fragments;
using TorroLor.Clans.Controller.Fragments.ClanEdit;
using TorroLor.Clans.Controller.Fragments.ClanInfo;
using TorroLor.Clans.Controller.Fragments.ClanTop;
using TorroLor.Clans.Model;
using TorroLor.Clans.Model.Helpers;
using TorroLor.Clans.View.ClanTop;
using TorroLor.Clans.View.Common;
using TorroLor.GameCore;
using TorroLor.GameCore.Features;
using TorroLor.GameCore.Features.CoreDefaults;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Bathyscapher.Tests
{
    /// <summary>
    /// xunit gives every class in the "Game" collection the same GameFixture and runs them one
    /// after another, so what one test leaves in the clan or the shop is seen by the next.
    /// </summary>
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
            // OwnClan makes the player administrator of a clan, so both join requests arrive at a
            // clan the player runs.
            var core = OwnClan();
            string accepted = "a" + Guid.NewGuid().ToString("N"), declined = "d" + Guid.NewGuid().ToString("N");
            Post("clan/join", accepted, ("clan_id", core.State.Clan.Id));
            Post("clan/join", declined, ("clan_id", core.State.Clan.Id));
            game.App.OpenClans();
            // The requests count is only refreshed by CheckCounters, so each poll calls it before
            // comparing with the two requests just sent.
            Assert.True(Boot.RunUntil(() => { core.CheckCounters(); return core.State.JoinRequestsCount == 2; }, 10f));

            ClanUser[] users = null;
            // users stays null until the success block fires, which the next wait polls for.
            core.GetIncomingPlayers(u => users = u, null);
            Assert.True(Boot.RunUntil(() => users != null, 10f));
            Assert.Contains(users, u => u.Id == accepted);
            int done = 0;
            bool unknownFailed = false;
            // done counts the two successful answers; the third call has only a fail block, so the
            // wait needs both done == 2 and unknownFailed.
            core.PromotePlayer(accepted, () => done++, null);
            core.KickFromClan(declined, () => done++, null);
            core.PromotePlayer("nobody", null, (code, message) => unknownFailed = true);
            Assert.True(Boot.RunUntil(() => done == 2 && unknownFailed, 10f));

            // The accepted player shows in the clan only after counters are refreshed, hence
            // CheckCounters inside the poll.
            Assert.True(Boot.RunUntil(() => { core.CheckCounters(); return core.State.Clan.GetUser(accepted) != null; }, 10f));
            Assert.Null(core.State.Clan.GetUser(declined));
            Assert.Equal(0, core.State.JoinRequestsCount);
            // The server's own view, read back as each player through user/get and cast to
            // UserStatus.
            Assert.Equal(UserStatus.InClan, (UserStatus)Post("user/get", accepted)["status"].AsInt);
            Assert.Equal(UserStatus.NoClan, (UserStatus)Post("user/get", declined)["status"].AsInt);
            // Only core.Close here, since no fragment was planted in the configuration.
            core.Close();
        }

        [Fact]
        public void TheTopListsClansInPlaceOrderWithTheUsersClanMarked()
        {
            var core = OwnClan();
            string leader = "l" + Guid.NewGuid().ToString("N");
            // A second clan whose leader posts a score of 1000000000, meant to outrank every other
            // clan, as the cells[0] check below expects.
            Post("clan/create", leader, ("title", "Leaders"));
            Post("score/update", leader, ("score", 1000000000));
            // Before the screen opens, the setUp points the prefab's TopListController at its
            // fragment.
            var top = Open<ClanTopFragment>(FragmentKind.ClanTop, "clanTop", t => Boot.Set(t.GetComponentInChildren<TopListController>(), "fragment", t));
            try
            {
                var content = ProgressTests.Field<ScrollRect>(top.GetComponentInChildren<TopListController>(), "scroll").content;
                // More than one cell means at least the player's clan and Leaders are listed.
                Assert.True(Boot.RunUntil(() => content.GetComponentsInChildren<ClanCellController>().Length > 1, 10f));
                var cells = content.GetComponentsInChildren<ClanCellController>();
                // Places must read 1, 2, 3 and so on in cell order; three cells must show "1",
                // "2", "3".
                Assert.Equal(Enumerable.Range(1, cells.Length).Select(i => i.ToString()), cells.Select(c => Text(c, "placeText")));
                Assert.Equal("Leaders", Text(cells[0], "titleText"));
                // The shown scores, parsed as long, must already be in descending order.
                Assert.Equal(cells.Select(c => long.Parse(Text(c, "scoreText"))).OrderByDescending(score => score), cells.Select(c => long.Parse(Text(c, "scoreText"))));
                // Exactly one cell has its userClanMarker active, and it must carry the player's
                // own clan title.
                var marked = Assert.Single(cells, c => ProgressTests.Field<GameObject>(c, "userClanMarker").activeSelf);
                Assert.Equal(core.State.Clan.Title, Text(marked, "titleText"));

                var country = ProgressTests.Field<CountryTopView>(top, "countryView");
                // The local toggle shows the country view with the adapter's country; switching to
                // recommendations hides it, and the list must reload to exactly the one clan
                // Leaders.
                ProgressTests.Field<Toggle>(top, "localToggle").isOn = true;
                Assert.True(country.gameObject.activeSelf);
                Assert.Equal(((IGameAdapter)game.Game).Country, country.CountryName);
                ProgressTests.Field<Toggle>(top, "recomendationsToggle").isOn = true;
                Assert.False(country.gameObject.activeSelf);
                Assert.True(Boot.RunUntil(() => content.GetComponentsInChildren<ClanCellController>().Select(c => Text(c, "titleText")).SequenceEqual(new[] { "Leaders" }), 10f));
            }
            finally
            {
                // In finally, so the planted fragment is removed even when an assertion fails.
                Close();
            }
        }

        [Fact]
        public void CreatingAClanPaysItsPriceAndWithTooLittleNothingIsPaidOrSent()
        {
            // Core, not OwnClan, since the player must be out of any clan to create one.
            var core = Core();
            IGameAdapter player = game.Game;
            var shop = game.Game.ShopingManager.State;
            var requests = new ConcurrentQueue<string>();
            if (core.State.IsUserInClan)
            {
                bool left = false;
                core.LeaveClan(() => left = true, null);
                Assert.True(Boot.RunUntil(() => left, 10f));
            }
            var edit = Open<ClanEditFragment>(FragmentKind.ClanEdit, "clanEdit");
            try
            {
                // ChestTaker fails every shortage prompt at once, so the short save does not wait
                // on a dialog.
                game.Game.AlertingManager.SetListener(new ChestTaker(game.Game));
                // Every request the server receives is queued, to check which paths were sent.
                game.Server.Log = requests.Enqueue;
                long price = core.Settings.parameters.createClanPrice;
                player.AddCurrency(price);
                // Leaves the balance one short: with a balance of 50 and a price of 100,
                // AddCurrency gives 150, spare is 150 - 100 + 1 = 51, and spending it leaves 99.
                double spare = shop.HardCurrency.value - price + 1;
                player.SpendCurrency(spare, PlaceOfSpendResources.Default);
                ProgressTests.Field<InputField>(edit, "nameInput").text = "Abyss";
                var save = ProgressTests.Field<Button>(edit, "saveButton");
                save.onClick.Invoke();
                Boot.Run(1f);
                // With one coin too little, nothing is paid and no clan/create request is sent.
                Assert.True(shop.HardCurrency == new CurrencyAmount(price - 1));
                Assert.DoesNotContain(requests, line => line.Contains("clan/create"));

                // Giving back spare makes the balance price - 1 + spare, enough for the second
                // save.
                player.AddCurrency(spare);
                var before = shop.HardCurrency;
                save.onClick.Invoke();
                // Unity's == makes a destroyed object equal null, so this waits for the edit
                // screen to close.
                Assert.True(Boot.RunUntil(() => edit == null, 10f));
                Assert.True(core.State.IsUserInClan && core.State.User.Role.IsAdministrator());
                Assert.Equal("Abyss", core.State.Clan.Title);
                Assert.True(shop.HardCurrency == before - new CurrencyAmount(price));
            }
            finally
            {
                // The fixture is shared, so its log and listener are reset here.
                game.Server.Log = null;
                game.Game.AlertingManager.SetListener(null);
                Close();
            }
        }

        [Fact]
        public void EditingRenamesTheClanOnTheServerAndABadNameSendsNothing()
        {
            var core = OwnClan();
            var requests = new ConcurrentQueue<string>();
            var edit = Open<ClanEditFragment>(FragmentKind.ClanEdit, "clanEdit");
            try
            {
                game.Server.Log = requests.Enqueue;
                var name = ProgressTests.Field<InputField>(edit, "nameInput");
                var save = ProgressTests.Field<Button>(edit, "saveButton");
                // The screen opens filled with the current title.
                Assert.Equal(core.State.Clan.Title, name.text);
                // A blank name must only raise the name error; the single clan/update counted
                // below then belongs to the good save.
                name.text = " ";
                save.onClick.Invoke();
                Assert.True(ProgressTests.Field<ErrorInputView>(edit, "nameError").IsError);

                string title = "Trench " + Guid.NewGuid().ToString("N").Substring(0, 6);
                ((IGameAdapter)game.Game).AddCurrency(core.Settings.parameters.updateClanPrice);
                name.text = title;
                save.onClick.Invoke();
                Assert.True(Boot.RunUntil(() => edit == null, 10f));
                Assert.Equal(1, requests.Count(line => line.Contains("clan/update")));
                // Read back from the server by a fresh player id through clan/get.
                Assert.Equal(title, Post("clan/get", "v" + Guid.NewGuid().ToString("N"), ("id", core.State.Clan.Id))["clan"]["title"].Value);
            }
            finally
            {
                game.Server.Log = null;
                Close();
            }
        }

        [Fact]
        public void LeavingTheClanSetsLeftAndItsInfoThenAsksToJoinIt()
        {
            var core = OwnClan();
            // The mate stays in the clan after the player leaves and later accepts the player's
            // join request with clan/promote.
            string mate = "m" + Guid.NewGuid().ToString("N"), clanId = core.State.Clan.Id;
            Post("clan/join", mate, ("clan_id", clanId));
            bool accepted = false;
            core.PromotePlayer(mate, () => accepted = true, null);
            Assert.True(Boot.RunUntil(() => accepted, 10f));
            var info = Open<ClanInfoFragment>(FragmentKind.ClanInfo, "clanInfo");
            try
            {
                var leave = ProgressTests.Field<Button>(info, "leaveButton");
                var join = ProgressTests.Field<Button>(info, "joinButton");
                // As a member, the leave button shows and the join button is hidden.
                Assert.True(Boot.RunUntil(() => leave.gameObject.activeSelf && !join.gameObject.activeSelf, 10f));
                // The members, each with its place, name (the mate has no nickname) and score.
                var content = ProgressTests.Field<ScrollRect>(ProgressTests.Field<UsersListController>(info, "usersList"), "scroll").content;
                Assert.True(Boot.RunUntil(() => content.GetComponentsInChildren<UserCellController>().Any(c => c.User.Id == mate), 10f));
                var cells = content.GetComponentsInChildren<UserCellController>();
                // One cell for each user whose role IsClanMember.
                Assert.Equal(info.Clan.Users.Count(u => u.Role.IsClanMember()), cells.Length);
                Assert.Equal(Enumerable.Range(1, cells.Length).Select(i => i.ToString()), cells.Select(c => Text(c, "placeText")));
                Assert.All(cells, c => Assert.Equal(c.User.Score.ToString(), Text(c, "scoreText")));
                Assert.Equal(mate.PlayerIdToTempNick(), Text(cells.Single(c => c.User.Id == mate), "nameText"));
                leave.onClick.Invoke();
                // Leaving sets UserStatus.Left, after which the two buttons swap.
                Assert.True(Boot.RunUntil(() => core.State.UserStatus == UserStatus.Left, 10f));
                Assert.True(Boot.RunUntil(() => join.gameObject.activeSelf && !leave.gameObject.activeSelf, 10f));

                join.onClick.Invoke();
                // Asking to join again leaves the status NoClan while Clan is still this one, a
                // pending request.
                Assert.True(Boot.RunUntil(() => core.State.UserStatus == UserStatus.NoClan && core.State.Clan?.Id == clanId, 10f));
                // The mate accepts the request by promoting the player's id.
                Post("clan/promote", mate, ("user_id", ((IGameAdapter)game.Game).PlayerId));
                // Membership shows only after counters are refreshed.
                Assert.True(Boot.RunUntil(() => { core.CheckCounters(); return core.State.IsUserClan(clanId); }, 10f));
            }
            finally
            {
                Close();
            }
        }

        [Fact]
        public void ReadingTheChatClearsTheUnreadCountAndAMessageReachesTheMates()
        {
            var core = OwnClan();
            string mate = "m" + Guid.NewGuid().ToString("N");
            Post("clan/join", mate, ("clan_id", core.State.Clan.Id));
            bool joined = false;
            core.PromotePlayer(mate, () => joined = true, null);
            Assert.True(Boot.RunUntil(() => joined, 10f));
            // Baseline, since earlier tests may leave messages unread.
            long unread = core.State.UnreadedMessageCount;
            int changes = 0;
            // counted runs on every OnNewMessagesCountChanged.
            Block counted = () => changes++;
            core.State.OnNewMessagesCountChanged += counted;
            var requests = new ConcurrentQueue<string>();
            try
            {
                // Post always sends text "help", so this message carries "help".
                Post("message/send", mate);
                Assert.True(Boot.RunUntil(() => { core.CheckCounters(); return core.State.UnreadedMessageCount == unread + 1; }, 10f));
                var info = Open<ClanInfoFragment>(FragmentKind.ClanInfo, "clanInfo");
                var timeline = ProgressTests.Field<Text>(info, "timeline");
                // Opening the chat reads it: the unread count drops to 0 and the timeline shows
                // "help".
                Assert.True(Boot.RunUntil(() => core.State.UnreadedMessageCount == 0 && timeline.text.Contains("help"), 10f));
                // At least two changes: the rise after the message and the reset on reading.
                Assert.True(changes >= 2);
                Post("message/send", mate);
                Assert.True(Boot.RunUntil(() => { core.CheckCounters(); return core.State.UnreadedMessageCount > 0; }, 10f));
                // Exactly 1 after the second message, because the earlier count was cleared.
                Assert.Equal(1, core.State.UnreadedMessageCount);

                long mateUnread = Post("user/get", mate)["unread_messages"].AsLong;
                var input = ProgressTests.Field<InputField>(info, "messageInput");
                var send = ProgressTests.Field<Button>(info, "sendButton");
                game.Server.Log = requests.Enqueue;
                // The blank input must send nothing, so the one message/send counted below is the
                // "hello".
                input.text = " ";
                send.onClick.Invoke();
                input.text = "hello";
                send.onClick.Invoke();
                Assert.True(Boot.RunUntil(() => timeline.text.Contains("hello"), 10f));
                Assert.Equal(1, requests.Count(line => line.Contains("message/send")));
                // The mate's unread count grows by the one message sent.
                Assert.Equal(mateUnread + 1, Post("user/get", mate)["unread_messages"].AsLong);
            }
            finally
            {
                // The state is shared, so the handler is removed.
                core.State.OnNewMessagesCountChanged -= counted;
                game.Server.Log = null;
                Close();
            }
        }

        [Fact]
        public void TravellingRaisesTheBattleDistanceOnTheServerWithTheNextScoreUpdate()
        {
            var core = OwnClan();
            var battleEvent = core.State.EventsCore.BattleEvent;
            var journey = game.Game.GamingManager.State.Journey;
            var requests = new ConcurrentQueue<string>();
            // Kept to be restored in finally, as are the clock shift and the log.
            var nextFlag = ProgressTests.Field<PLong>(journey.LocationFlagsProcessor, "nextKilometer");
            long shift = game.Server.ClockShift;
            // A synchronization started after this call has finished.
            void Synchronize()
            {
                int finished = 0;
                Block count = () => finished++;
                battleEvent.OnSynchronizeFinished += count;
                // A synchronization already running may finish first, so two finishes are awaited;
                // the second belongs to a call made after subscribing.
                Assert.True(Boot.RunUntil(() => { battleEvent.SynchronizeBattle(true); return finished >= 2; }, 10f));
                battleEvent.OnSynchronizeFinished -= count;
            }
            // The own clan's score in the battle; First throws if the clan is not in it.
            double Distance() => battleEvent.Battle.ClansData.First(c => c.id == core.State.Clan.Id).Score;
            try
            {
                // No flag on the way, so the score (the flags) stays the same.
                Boot.Set(journey.LocationFlagsProcessor, "nextKilometer", (PLong)(journey.Kilometers + 1000));
                // The battle after next: the next one may be over already for another test.
                for (int i = 0; i < 2; i++)
                {
                    Synchronize();
                    // Sets the server clock ten seconds past the next battle: if it starts 5000
                    // seconds from now, the shift is 5010.
                    game.Server.ClockShift = battleEvent.NextBattleTime + 10 - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                }
                // The distance so far reaches the server; what it gains on the dive comes with the 5-second updates alone.
                game.Server.Log = requests.Enqueue;
                ((IGameProvider)game.Game).ForceUpdateScore();
                // ForceUpdateScore sends the score at once; the wait ends once a score/update is
                // logged.
                Assert.True(Boot.RunUntil(() => requests.Any(line => line.Contains("score/update")), 10f));
                Synchronize();
                // Positions in meters: 3 km and 250 m give 3250.
                double before = Distance(), start = journey.Kilometers * 1000 + journey.Meters;
                // Dives until more than 10 meters past start, 120 seconds at most.
                Assert.True(game.Dive(() => journey.Kilometers * 1000 + journey.Meters > start + 10, 120f));
                // Synchronizes again until the distance is larger than before the dive.
                Assert.True(Boot.RunUntil(() => { battleEvent.SynchronizeBattle(true); return Distance() > before; }, 10f));
            }
            finally
            {
                game.Server.Log = null;
                game.Server.ClockShift = shift;
                Boot.Set(journey.LocationFlagsProcessor, "nextKilometer", nextFlag);
            }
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
                // Adding NextBattleTime + 10 - now - shift leaves a net shift of NextBattleTime +
                // 10 - now, ten seconds into the next battle, as in the other battle test.
                game.Server.ClockShift += battleEvent.NextBattleTime + 10 - DateTimeOffset.UtcNow.ToUnixTimeSeconds() - shift;
                if (oxygen.IsEmpty)
                {
                    // An empty oxygen storage is pumped with emptyAirCharge before the 20 seconds
                    // of play.
                    oxygen.ManualPumping(oxygen.baseData.emptyAirCharge);
                }
                game.Run(20f);
                Assert.True(Boot.RunUntil(() =>
                {
                    ((IGameProvider)game.Game).ForceUpdateScore();
                    battleEvent.SynchronizeBattle(true);
                    // Waits for a battle in which the clan has a score above zero.
                    return battleEvent.HaveBattle && battleEvent.Battle.ClansData.Any(c => c.id == core.State.Clan.Id && c.Score > 0);
                }, 10f));

                // Thirteen hours forward, then synchronizing until FinalBattleDataWasLoaded.
                game.Server.ClockShift += 13 * 3600;
                Assert.True(Boot.RunUntil(() => { battleEvent.SynchronizeBattle(true); return battleEvent.Battle.FinalBattleDataWasLoaded; }, 10f));
                var hard = shop.HardCurrency;
                long keys = shop.ChestKeys;
                int answers = 0;
                bool again = false;
                // The false and the true call must both succeed; a third false call expects only
                // its fail block, the reward having been taken.
                battleEvent.TakeReward(false, () => answers++, null);
                battleEvent.TakeReward(true, () => answers++, null);
                Assert.True(Boot.RunUntil(() => answers == 2, 10f));
                battleEvent.TakeReward(false, null, (code, message) => again = true);
                Assert.True(Boot.RunUntil(() => again, 10f));
                // ChestTaker took two chests, and the hard currency and chest keys rose.
                Assert.Equal(2, chests.Taken);
                Assert.True(shop.HardCurrency > hard);
                Assert.True(shop.ChestKeys > keys);
            }
            finally
            {
                game.Game.AlertingManager.SetListener(null);
                // Restores the saved shift rather than undoing the added amount.
                game.Server.ClockShift = shift;
            }
        }

        [Fact]
        public void TheInviteCardShowsTheRewardAndOpensTheInvites()
        {
            var core = Core();
            var card = new GameObject("InviteFriends");
            // Unity does not wake components of an inactive object, so the card stays inactive
            // until its fields are set and injected.
            card.SetActive(false);
            var controller = card.AddComponent<InviteFriendsController>();
            var reward = card.AddComponent<Text>();
            Boot.Set(controller, "reward", reward);
            var button = card.AddComponent<Button>();
            Boot.Set(controller, "button", button);
            Boot.Container.Inject(controller);
            card.SetActive(true);
            // Closes the clans first, so IsClansShowed below can only come from the button.
            core.Close();

            button.onClick.Invoke();
            // The reward text is "+" followed by the test referrals data's invite_reward.
            Assert.Equal("+" + JSON.Parse(TestData.Text("RENRIREN/referals.json"))["invite_reward"].Value, reward.text);
            Assert.True(core.IsClansShowed);
            core.Close();
            UnityEngine.Object.Destroy(card);
        }

        private static ClanCore Core() => BBGC.Features.Clans().Core;

        // The player as administrator of a private clan of their own, made as the clan edit screen makes it.
        private ClanCore OwnClan()
        {
            var core = Core();
            // Waits, refreshing counters, until the clan state is initialized.
            Assert.True(Boot.RunUntil(() => { core.CheckCounters(); return core.State.Initialized; }, 10f));
            // An administrator of a clan already is reused as is.
            if (core.State.IsUserInClan && core.State.User.Role.IsAdministrator())
            {
                return core;
            }
            bool done = false;
            // A member of some other clan leaves it first.
            if (core.State.IsUserInClan)
            {
                core.LeaveClan(() => done = true, null);
                Assert.True(Boot.RunUntil(() => done, 10f));
            }
            ((IGameAdapter)game.Game).AddCurrency(core.Settings.parameters.createClanPrice);
            // done may still be true from leaving, so the wait also needs IsUserInClan.
            core.CreateClan("Deep", new PredefinedIcon(0), false, () => done = true, null);
            Assert.True(Boot.RunUntil(() => done && core.State.IsUserInClan, 10f));
            return core;
        }

        // A clan screen opened as the game opens one (AppController.OpenClanFragmend), from its prefab, which the
        // clan configuration's fragments asset holds until Close.
        private T Open<T>(FragmentKind kind, string field, Action<T> setUp = null) where T : Fragment
        {
            // setUp runs on this prefab before any screen is made from it.
            var prefab = (T)ProgressTests.Make(typeof(T), true, Engine.Prefab(field).transform);
            setUp?.Invoke(prefab);
            // A fresh fragments asset with only the requested field set.
            var fragments = ScriptableObject.CreateInstance<ClanFragments>();
            Boot.Set(fragments, field, prefab);
            Boot.Set(Core().Settings.configuration, "fragments", fragments);
            game.App.OpenClanFragmend(kind);
            // Runs 0.05 seconds so the screen is created; FindObjectOfType then returns the first
            // active T in the scene.
            Boot.Run(0.05f);
            return UnityEngine.Object.FindObjectOfType<T>();
        }

        // What a text field of a cell shows.
        private static string Text(Component cell, string field) => ProgressTests.Field<Text>(cell, field).text;

        private static void Close()
        {
            // Closes the clans, then clears the planted fragments so the next Open starts clean.
            Core().Close();
            Boot.Set(Core().Settings.configuration, "fragments", null);
        }

        // A request of another player to the clans server, as their own game would send it; its reply.
        private JSONNode Post(string path, string playerId, params (string Key, JSONNode Value)[] fields)
        {
            // Every request carries player_id, player_key "key" and text "help"; a field with the
            // same key overrides them.
            var body = new JSONObject();
            body["player_id"] = playerId;
            body["player_key"] = "key";
            body["text"] = "help";
            foreach (var (key, value) in fields)
            {
                body[key] = value;
            }
            // Blocks on .Result so the test stays synchronous; the reply body is parsed as JSON.
            using (var client = new HttpClient())
            using (var reply = client.PostAsync("http://127.0.0.1:" + game.Server.Port + "/clans/" + path, new StringContent(body.ToString(), Encoding.UTF8, "application/json")).Result)
            {
                return JSON.Parse(reply.Content.ReadAsStringAsync().Result);
            }
        }

        // The chest screen's part: the chest's reward is taken, then the clans are shown again.
        private class ChestTaker : IAlertingListener
        {
            /// <summary>
            /// Used to reach the journey's ChestsProcessor.
            /// </summary>
            private readonly GameController game;

            public ChestTaker(GameController game)
            {
                this.game = game;
            }

            public int Taken { get; private set; }

            /// <summary>
            /// Any currency shortage fails at once through onFail.
            /// </summary>
            public void NotEnoughHardCurrency(CurrencyAmount needed, Block onSuccess, FailBlock onFail) => onFail.SafeInvoke();

            public void NotEnoughSoftCurrency(CurrencyAmount neededSoftCurrency, CurrencyAmount hardCost, Block onSuccess, Block onSoftPlusHardPurchase, FailBlock onFail) => onFail.SafeInvoke();

            /// <summary>
            /// Creates and takes the chest's reward through the journey's ChestsProcessor, counts
            /// it and reports success.
            /// </summary>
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
