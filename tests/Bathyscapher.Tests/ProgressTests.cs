/*
 * Plays the shared game onward through quests, flags, new locations and scene loads, and builds
 * single scene objects to check screens, badges and hints against that progress. Travel dives
 * second by second as a player would, pumping air when the tank runs low, until a condition holds.
 * Make builds a component as its prefab would, filling its serialized fields, injecting it and
 * waking it. Most objects made for a test are destroyed at the test's end. Field reads private
 * fields of the objects built, and Page is a screen that hides at once.
 */
using System;
using System.Linq;
using System.Reflection;
using Bathyscapher.Host;
using DrasaRa.Bathyscapher.Model;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Messaging;
using DrasaRa.Bathyscapher.Presentation;
using DrasaRa.Bathyscapher.Presentation.Game;
using DrasaRa.Bathyscapher.Presentation.Transit;
using DrasaRa.Bathyscapher.Presentation.UI.GameScene.Statistic;
using DrasaRa.Bathyscapher.Presentation.UI.Notification;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using DrasaRa.Bathyscapher.SceneLoading;
using DrasaRa.Bathyscapher.ViewModel.UI.Screens;
using DrasaRa.Common.CameraUtils;
using TorroLor.GameCore.Features.CoreDefaults;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using Screen = DrasaRa.Bathyscapher.Presentation.UI.Screens.Screen;

namespace Bathyscapher.Tests
{
    [Collection("Game")]
    public class ProgressTests
    {
        private readonly GameFixture game;

        public ProgressTests(GameFixture game)
        {
            this.game = game;
        }

        private IGamingState State => game.Game.GamingManager.State;

        [Fact]
        public void FinishingTheCurrentQuestAwardsItsFlagsAndStartsTheNext()
        {
            var quests = State.QuestManager;
            // Travels until quests are no longer blocked, so that a current quest exists and can
            // be finished.
            Assert.True(Travel(game, () => !quests.IsQuestsBlocked));
            var quest = quests.CurrentQuest;
            Assert.False(quest.Completed);
            var flags = State.Journey.LocationFlagsProcessor.TotalCollectedFlags;

            // Each task ends as its game event ends it at its total.
            foreach (var task in quest.CurrentTasks)
            {
                task.Completed = true;
            }

            Assert.Contains(quest, quests.CompletedQuests);
            // The collected flags must grow by at least the quest's flags; the check is at least,
            // not equal.
            Assert.True(State.Journey.LocationFlagsProcessor.TotalCollectedFlags >= flags + quests.FlagsCount(quest));
            Assert.NotSame(quest, quests.CurrentQuest);
            Assert.True(quests.CurrentQuest.BaseData.Id > quest.BaseData.Id);
        }

        [Fact]
        public void TravelPicksUpFlagsForTheScoreAndLightsTheMapBadgeUntilTheMapIsOpened()
        {
            var flags = State.Journey.LocationFlagsProcessor;
            var picked = 0;
            var opened = 0;
            // picked keeps the latest total of collected flags, and opened counts the map
            // openings.
            flags.OnCollectedFlagsChange.Subscribe(total => picked = total);
            flags.OnMapOpen.Subscribe(_ => opened++);

            Assert.True(Travel(game, () => picked > 0));
            // The game's score equals the total of collected flags.
            Assert.Equal(picked, ((IGameAdapter)game.Game).Score);
            var timer = Make<GlobalDiscreteTimer>();
            // The screen system is made asleep, only to be found; the timer and the badge mediator
            // are woken.
            var screens = Make<ScreenSystem>(false);
            var badges = Make<NotificationPointsMediator>();
            Assert.True(badges.MapNotification);

            flags.MapOpened();
            // Opening the map twice signals only once, and the badge stays off afterwards.
            flags.MapOpened();
            Assert.Equal(1, opened);
            Assert.True(flags.MapWasOpen);
            Assert.False(badges.MapNotification);
            foreach (var component in new Component[] { badges, screens, timer })
            {
                Object.Destroy(component.gameObject);
            }
        }

        [Fact]
        public void ANewLocationGoesThroughTransitBackToTheDiveOrToTheSurface()
        {
            var journey = State.Journey;
            var oxygen = State.BathyscapheModule.OxygenStorage;
            // Travels until the journey reaches a new location, whose id is past the first.
            Assert.True(Travel(game, () => journey.NewLocation));
            Assert.True(journey.LevelProcessor.MetaLevel.LocationId > 1);
            Make<GlobalDiscreteTimer>();

            // With an empty tank, the transit leads to the Afloat scene once the transit time plus
            // two seconds has run.
            oxygen.TakeAir(oxygen.Reserve);
            Make<TransitController>();
            game.Run(game.Game.Configuration.data.timeTransit + 2);
            Assert.Equal("Afloat", SceneManager.GetActiveScene().name);

            // With air pumped, a new timer and a new transit controller are made in the Afloat
            // scene, and the transit's vkButton leads back down to the Game scene.
            oxygen.ManualPumping();
            Make<GlobalDiscreteTimer>();
            Field<Button>(Make<TransitController>(), "vkButton").onClick.Invoke();
            game.Run(game.Game.Configuration.data.timeTransit + 2);
            Assert.Equal("Game", SceneManager.GetActiveScene().name);

            // CheckUpdateLocation reports the new location once and clears NewLocation, so a
            // second call returns false.
            Assert.True(journey.CheckUpdateLocation());
            Assert.False(journey.NewLocation);
            Assert.False(journey.CheckUpdateLocation());
        }

        [Fact]
        public void ALoadHiddenWhileHeldOrCutShortByAForcedLoadLeavesTheLoaderFreeForTheNextScene()
        {
            var loader = Object.FindObjectOfType<SceneLoader>();
            Func<string> scene = () => SceneManager.GetActiveScene().name;
            // No load is under way: the loader's screen is down (the game's first load is over).
            Boot.RunUntil(() => !loader.GetComponent<Canvas>().enabled, 30, false);
            try
            {
                // The rockfall paywall hides the loader outright while a load it covers is held.
                loader.LoadScene(new AfloatSceneParams(), UpDownLoaderParams.up);
                // The load passes through the Loading scene, where a hold is requested; the load
                // still reaches Afloat, and HideLoader then hides the loader before the next load
                // down to Game.
                Assert.True(Boot.RunUntil(() => scene() == "Loading", 10, false));
                loader.RequestHoldLoader(new object());
                Assert.True(Boot.RunUntil(() => scene() == "Afloat", 10, false));
                game.Run(1);
                loader.HideLoader();
                loader.LoadScene(new GameSceneParams(), UpDownLoaderParams.down);
                Assert.True(Boot.RunUntil(() => scene() == "Game", 10, false));
                game.Run(1);

                // A forced load cuts the running one short: its caller is answered at once, the forced one completes.
                bool first = false, forced = false;
                // A load up to Afloat is started, and 0.3 seconds later a forced load to Game with
                // the standard loader cuts it short; both callbacks must run, and Game must be the
                // scene.
                loader.LoadScene(new AfloatSceneParams(), UpDownLoaderParams.up, () => first = true);
                game.Run(0.3f);
                loader.LoadScene(new GameSceneParams(), StandartLoaderParams.standart, () => forced = true, true);
                Assert.True(Boot.RunUntil(() => first && forced, 10, false));
                Assert.Equal("Game", scene());
            }
            finally
            {
                // Whatever the asserts did, the loader is hidden and a forced load returns to the
                // Game scene for the tests that follow.
                loader.HideLoader();
                loader.LoadScene(new GameSceneParams(), forceLoad: true);
                Boot.RunUntil(() => scene() == "Game", 10, false);
                game.Run(1);
            }
        }

        [Fact]
        public void TheStatisticPanelShowsTheJourneyAndSharingItCountsForQuests()
        {
            var module = State.BathyscapheModule;
            var scene = new Component[] { Make<OrthographicScaler>(false), Make<ScreenSystem>(false) };
            // The scaler and the screen system are made asleep for the panel to find, and the
            // panel is woken.
            var panel = Make<BathyscapheStatisticController>();
            var shares = 0;
            State.QuestManager.OnShare.Subscribe(_ => shares++);

            panel.SetInfo(new BathyscapheInfo(module.Bathyscaphe, module));
            // Spaces are removed from the panel's text before comparing, so kilometers shown with
            // spaced digit groups still match ToString().
            Assert.Equal(State.Journey.Kilometers.ToString(), Field<Text>(panel, "kilometers").text.Replace(" ", ""));
            Assert.False(string.IsNullOrEmpty(Field<Text>(panel, "nameText").text));

            // The show button shares the statistic, which is counted by a single OnShare signal.
            Field<Button>(panel, "showButton").onClick.Invoke();
            Assert.Equal(1, shares);
            foreach (var component in scene.Append(panel))
            {
                Object.Destroy(component.gameObject);
            }
        }

        // Only the close of the visible top reports the screen it reveals: a screen closed under another one in its queue,
        // or under a higher queue's screen, leaves the top as it is.
        [Fact]
        public void ClosingAScreenUnderTheTopLeavesTheTopReported()
        {
            // The hub setup is made asleep so that its hub can be set before it wakes; the hub
            // lists one Page each for Artifacts, the lucky wheel and the shop.
            var setup = Make<DrasaRa.Bathyscapher.ScreenHubSetup>(false);
            var hub = ScriptableObject.CreateInstance<ScreenPrefabHub>();
            var pages = new[] { ScreenType.Artifacts, ScreenType.LuckyWheel, ScreenType.Shop }.Select(type =>
            {
                var page = Make<Page>(false);
                page.type = type;
                return (Screen)page;
            }).ToArray();
            // Sets the named fields of the hub and the setup, then wakes the setup with its hub in
            // place.
            Boot.Set(hub, "screens", pages);
            Boot.Set(setup, "hub", hub);
            setup.gameObject.SetActive(true);
            var changer = Make<SceneChanger>(false);
            var screens = Make<ScreenSystem>();
            var changes = new System.Collections.Generic.List<Screen>();
            try
            {
                using (screens.OnScreenChanged.Subscribe(changes.Add))
                {
                    // Changes recorded: Artifacts, then the lucky wheel. Closing Artifacts under
                    // it adds nothing, then the shop is shown, and closing the lucky wheel under
                    // the shop adds nothing. Closing the shop leaves no screen, which is recorded
                    // as null.
                    screens.ShowEffectsScreen();
                    screens.ShowLuckyWheel();
                    screens.CloseScreen(changes[0]);
                    screens.ShowShop();
                    screens.CloseScreen(changes[1]);
                    screens.CloseScreen(changes[2]);
                }
            }
            finally
            {
                foreach (var component in pages.Append<Component>(setup).Append(changer).Append(screens))
                {
                    Object.Destroy(component.gameObject);
                }
            }
            // The asserts run after the objects are destroyed, so a failing assert leaves no
            // screen objects behind.
            Assert.Equal(new[] { ScreenType.Artifacts, ScreenType.LuckyWheel, ScreenType.Shop }, changes.Take(3).Select(screen => screen.Type));
            Assert.Equal(new Screen[] { null }, changes.Skip(3));
        }

        [Fact]
        public void AnAffordableLicenceIsHintedOnceUntilItGoesOutOfReachAgain()
        {
            var tutorial = game.Game.TutorialManager;
            if (!tutorial.State.BasicTutorialCompleted)
            {
                tutorial.SkipBaseTutorial();
            }
            var shop = (IShopingProvider)game.Game.ShopingManager;
            var purse = shop.CurrentSoftCurrency;
            var messages = game.Game.ShortMessagingManager;
            var hints = 0;
            // Counts only the short messages of the licence-detail type.
            messages.Message.Where(m => m != null && m.type == ShortMessageType.LicenceDetail).Subscribe(_ => hints++);
            // check sets soft currency to the given amount, lets 20 seconds pass for a hint to
            // appear, then deletes every queued message so none carries over to the next check.
            Action<CurrencyAmount> check = soft =>
            {
                shop.SpendSoftCurrency(shop.CurrentSoftCurrency, null, null);
                shop.AddSoftCurrency(soft);
                game.Run(20);
                while (messages.Message.Value != null)
                {
                    messages.DeleteCurrentMessage();
                }
            };
            var timer = Make<GlobalDiscreteTimer>();
            var screens = Make<ScreenSystem>(false);
            var controller = Make<NotificationMessagesController>();

            check(0);
            Assert.Equal(0, hints);
            // The first time a licence becomes affordable, hints are shown. Staying rich adds
            // none, while falling to 0 and rising again shows the same number again, which doubles
            // the count.
            check(1000000);
            var affordable = hints;
            Assert.True(affordable > 0);
            check(1000000);
            Assert.Equal(affordable, hints);
            check(0);
            check(1000000);
            Assert.Equal(2 * affordable, hints);
            // The amount read at the start is passed to check before the objects are destroyed.
            check(purse);
            foreach (var component in new Component[] { controller, screens, timer })
            {
                Object.Destroy(component.gameObject);
            }
        }

        // Dives as the Afloat and Game scenes let the player (host/Player.cs): past the tutorial, air pumped whenever
        // the tank runs low, until done or the game seconds run out.
        internal static bool Travel(GameFixture game, Func<bool> done, int seconds = 1800)
        {
            var tutorial = game.Game.TutorialManager;
            if (!tutorial.State.BasicTutorialCompleted)
            {
                tutorial.SkipBaseTutorial();
            }
            var oxygen = game.Game.GamingManager.State.BathyscapheModule.OxygenStorage;
            // Each pass runs one game second, so seconds caps the number of passes, and air is
            // pumped whenever the reserve falls below 5. The result is done() read once more, so
            // reaching the goal on the last pass still counts.
            for (int i = 0; i < seconds && !done(); i++)
            {
                if (oxygen.Reserve < 5)
                {
                    oxygen.ManualPumping();
                }
                game.Run(1);
            }
            return done();
        }

        // A scene object as its prefab would give it, once destroyed objects are gone and no scene load is under way:
        // a widget or child object for each serialized field, injected, then woken (or left asleep, only to be found).
        internal static T Make<T>(bool wake = true) where T : Component
        {
            // One frame lets objects destroyed earlier disappear; then the wait, with a limit of
            // 30, lasts until the active scene has a name other than Loading.
            Boot.Run(1f / 60f, false);
            Boot.RunUntil(() => !string.IsNullOrEmpty(SceneManager.GetActiveScene().name) && SceneManager.GetActiveScene().name != "Loading", 30, false);
            return (T)Make(typeof(T), wake, null);
        }

        internal static Component Make(Type type, bool wake, Transform parent)
        {
            var gameObject = new GameObject(type.Name);
            // The object starts inactive, so its component does not wake before its fields are
            // filled and it is injected.
            gameObject.SetActive(false);
            gameObject.transform.SetParent(parent, false);
            var component = gameObject.AddComponent(type);
            // Each class from the type up to MonoBehaviour is walked with DeclaredOnly, so private
            // serialized fields of base classes are filled too; nothing is filled when wake is
            // false.
            for (var t = type; wake && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only empty fields that Unity would serialize, public or marked
                    // SerializeField, are filled.
                    if (field.GetValue(component) != null || !(field.IsPublic || field.IsDefined(typeof(SerializeField))))
                    {
                        continue;
                    }
                    if (field.FieldType == typeof(GameObject))
                    {
                        var child = new GameObject(field.Name);
                        child.transform.SetParent(gameObject.transform, false);
                        field.SetValue(component, child);
                    }
                    else if (field.FieldType.IsArray)
                    {
                        field.SetValue(component, Array.CreateInstance(field.FieldType.GetElementType(), 0));
                    }
                    else if (typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract)
                    {
                        // A concrete component field gets a woken component, made recursively on a
                        // child object of this one.
                        field.SetValue(component, Make(field.FieldType, true, gameObject.transform));
                    }
                }
            }
            if (wake)
            {
                // Injection comes before activation, so whatever it sets is in place when the
                // component wakes.
                Boot.Container.Inject(component);
                gameObject.SetActive(true);
            }
            return component;
        }

        // A screen of the given type that hides at once.
        private sealed class Page : Screen
        {
            public ScreenType type;

            public override ScreenType Type => type;

            /// <summary>
            /// Hided is called in the same call as the base hide, not later.
            /// </summary>
            public override void Hide(bool remove)
            {
                base.Hide(remove);
                Hided();
            }
        }

        /// <summary>
        /// Reads a non-public instance field by name from the runtime type; a private field
        /// declared only on a base class is not found this way.
        /// </summary>
        internal static T Field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }
}
