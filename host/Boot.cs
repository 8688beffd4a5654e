// The start: does what Unity does with the boot scene, and no more. It creates the boot scene's objects with the
// references the scene would hand them (serialized fields are set as the scene file would set them), installs the
// game's Zenject installer, runs frames at 60 per second and raises pause and quit so the game saves.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using DrasaRa.Bathyscapher;
using DrasaRa.Bathyscapher.Audio;
using DrasaRa.Bathyscapher.Components;
using DrasaRa.Bathyscapher.Presentation;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using DrasaRa.Bathyscapher.Resources;
using DrasaRa.Bathyscapher.SceneLoading;
using DrasaRa.Bathyscapher.ScriptableObjects.Bundles;
using DrasaRa.Bathyscapher.ViewModel;
using DrasaRa.Bathyscapher.ViewModel.UI;
using I2.Loc;
using Spine.Unity;
using TorroLor.Bundler;
using TorroLor.Chronometer;
using TorroLor.GameCore;
using TorroLor.GameCore.Features.Notifications;
using TorroLor.GameCore.Graphic;
using TorroLor.Resolutor;
using TorroLor.TestApplication;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Zenject;
using Object = UnityEngine.Object;

namespace Bathyscapher.Host
{
    /// <summary>
    /// Holds the boot state shared between calls: Start fills the asset fields and App, and
    /// InstallScene reads them, so InstallScene must follow Start.
    /// </summary>
    public static class Boot
    {
        /// <summary>
        /// Default server base URL; LoadConfig replaces each occurrence of it in GCConfig.json with
        /// the URL given to Start, and Program uses it when --server is not passed.
        /// </summary>
        public const string ConfigServer = "http://127.0.0.1:8080";
        /// <summary>
        /// Built once in Start from six BundleConfiguration assets; the same instance goes to
        /// BundlerManager and to every installer InstallScene makes.
        /// </summary>
        private static BathyscapherBundleMetaConfiguration bundles;
        private static ResourceIconContainer resourceIcons;
        private static ChestsContainer chests;
        private static LuckyWheelViewModelContainer luckyWheel;

        /// <summary>
        /// App is set in Start before the scene is installed and Context right after; Container
        /// throws a NullReferenceException until Context is set.
        /// </summary>
        public static AppController App { get; private set; }
        public static SceneContext Context { get; private set; }
        public static DiContainer Container => Context.Container;

        // Loads the boot scene: data from dataDir (Resources, bundles), the save in saveDir, servers at serverUrl.
        public static AppController Start(string dataDir, string saveDir, string serverUrl = ConfigServer)
        {
            // Stored as absolute paths; streaming assets are read from the same data directory as
            // everything else.
            Engine.DataPath = Path.GetFullPath(dataDir);
            Engine.StreamingAssetsPath = Engine.DataPath;
            Engine.PersistentDataPath = Path.GetFullPath(saveDir);
            // Made before any object can write a save; an existing directory is left as it is.
            Directory.CreateDirectory(Engine.PersistentDataPath);

            bundles = ScriptableObject.CreateInstance<BathyscapherBundleMetaConfiguration>();
            // Each group names both the field and the asset, e.g. "ocean" sets oceanConfiguration
            // from BundleConfigs/oceanConfiguration; Set throws MissingFieldException if the class
            // has no such field.
            foreach (var group in new[] { "ocean", "bathyscaphe", "common", "bigSpineScenes", "bigSprites", "tutorial" })
            {
                Set(bundles, group + "Configuration", Resources.Load<BundleConfiguration>("BundleConfigs/" + group + "Configuration"));
            }
            // These three assets are kept in fields because InstallScene, not Start, hands them to
            // the installer.
            resourceIcons = Resources.Load<ResourceIconContainer>("ViewModel/ResourceIconContainer");
            chests = Resources.Load<ChestsContainer>("ViewModel/ChestsContainer");
            luckyWheel = Resources.Load<LuckyWheelViewModelContainer>("ViewModel/LuckyWheelViewModelContainer");

            // The objects wake in this order once the context has injected them.
            var scalers = Root("Scalers");
            // Because Root creates objects inactive, AddComponent here does not run Awake; that
            // waits until the roots are activated at the end of Start.
            scalers.AddComponent<CoreScalerKey>();
            scalers.AddComponent<GameScalerKey>();
            scalers.AddComponent<SafeAreaGameKey>();

            var caches = Root("Caches");
            // Set returns its target, so each cache is configured and kept in one expression; each
            // storage names a single atlas bundle built by Storage.
            var coreCache = Set(caches.AddComponent<CoreCache>(), "storage", Storage("atlas_core"));
            var gameCache = Set(caches.AddComponent<GameResourceCache>(), "storage", Storage("atlas_game"));

            var core = Root("GameCore");
            Set(core.AddComponent<GCBehaviour>(), "config", LoadConfig(serverUrl));
            // GetComponent finds the GCBehaviour added on the previous line; both caches made
            // above go into waitingCache.
            Set(core.GetComponent<GCBehaviour>(), "waitingCache", new ResourceCache[] { coreCache, gameCache });

            Set(Root("Bundler").AddComponent<BundlerManager>(), "configuration", bundles);

            // AlertsCanvas is a separate root, yet its Alerts child is wired into
            // ServiceCanvasController below.
            var alertsCanvas = Root("AlertsCanvas").AddComponent<Canvas>();
            var service = Root("ServiceCanvas");
            service.AddComponent<Canvas>();
            // Clans starts inactive; Notification is active but its Panel starts inactive.
            var clans = Child(service, "Clans", false);
            var notifications = Child(service, "Notification", true).AddComponent<NotificationController>();
            Set(notifications, "panel", Child(notifications.gameObject, "Panel", false));
            var serviceCanvas = service.AddComponent<ServiceCanvasController>();
            Set(serviceCanvas, "clanCanvasGroup", clans.AddComponent<CanvasGroup>());
            Set(serviceCanvas, "alertsCanvas", alertsCanvas);
            Set(serviceCanvas, "clans", clans.AddComponent<RectTransform>());
            Set(serviceCanvas, "clansFragment", Child(clans, "Fragment", true).AddComponent<RectTransform>());
            Set(serviceCanvas, "alerts", Child(alertsCanvas.gameObject, "Alerts", true).AddComponent<RectTransform>());
            Set(serviceCanvas, "notificationController", notifications);

            var loaderObject = Root("SceneLoader");
            // Each loading screen starts inactive under SceneLoader; allScreens lists them in the
            // order standart, upDown, cap.
            var standart = LoadingScreen<StandartLoadingScreen>(loaderObject, "StandartLoader");
            Set(standart, "ruLogo", Child(standart.gameObject, "RuLogo", false));
            Set(standart, "enLogo", Child(standart.gameObject, "EnLogo", true));
            var upDown = LoadingScreen<UpDownLoadingScreen>(loaderObject, "UpDownLoader");
            // UpDownLoadingScreen's fields are public and assigned directly; private fields
            // elsewhere go through Set.
            upDown.dialPointer = Child(upDown.gameObject, "DialPointer", true).AddComponent<RectTransform>();
            upDown.upArrow = Child(upDown.gameObject, "UpArrow", false);
            upDown.downArrow = Child(upDown.gameObject, "DownArrow", false);
            var cap = LoadingScreen<CapLoadingScreen>(loaderObject, "CapLoader");
            Set(loaderObject.AddComponent<SceneLoader>(), "allScreens", new LoadingScreen[] { standart, upDown, cap });

            var appObject = Root("AppController");
            App = appObject.AddComponent<AppController>();
            // Fabric and Crashlytics are plain active root objects with no components; being
            // active, they are not in the list activated after install.
            Set(App, "fabricObject", new GameObject("Fabric"));
            Set(App, "crashlyticsObject", new GameObject("Crashlytics"));
            Set(App, "serviceCanvas", serviceCanvas);

            var localization = Root("Localization").AddComponent<LocalizationUtils>();
            // The three localization components share the Localization object and are assigned to
            // its public fields.
            localization.text = localization.gameObject.AddComponent<Text>();
            localization.localize = localization.gameObject.AddComponent<Localize>();
            localization.localizationParamsManager = localization.gameObject.AddComponent<LocalizationParamsManager>();

            var audio = Root("Audio");
            var sound = audio.AddComponent<SoundManager>();
            Set(sound, "soundContainer", Resources.Load<SoundContainer>("ViewModel/SoundContainer"));
            Set(sound, "UIAudioSource", audio.AddComponent<AudioSource>());
            Set(sound, "oceanAudioSource", audio.AddComponent<AudioSource>());
            // The mixer is a new, empty AudioMixer, not one loaded from the data directory.
            Set(audio.AddComponent<AudioMixerController>(), "mixer", new AudioMixer());

            var setup = Root("BaseSceneSetup");
            setup.AddComponent<BaseBundleLoader>();
            setup.AddComponent<BaseSceneSetup>();

            // Collected before InstallScene, so the SceneContext root it creates is not in the
            // list and activates itself; only inactive roots are gathered, which leaves out Fabric
            // and Crashlytics.
            var roots = Object.FindObjectsOfType<Transform>(true).Where(t => t.parent == null && !t.gameObject.activeSelf)
                .Select(t => t.gameObject).ToList();
            // Activation waits until install returns; a root activated earlier would run its Awake
            // before the context could inject it.
            Context = InstallScene();
            foreach (var root in roots)
            {
                root.SetActive(true);
            }
            return App;
        }

        // What every scene holds: a SceneContext with the game's installer. Scene objects made inactive before it is
        // installed are injected before they wake, as in Unity.
        public static SceneContext InstallScene()
        {
            // Created inactive so the installer's fields and Installers can be set before
            // SceneContext runs.
            var contextObject = Root("SceneContext");
            var context = contextObject.AddComponent<SceneContext>();
            var installer = contextObject.AddComponent<BathyscapherInstaller>();
            // App must already be set by Start; the installer binds this instance as the
            // AppController.
            Set(installer, "appController", App);
            Set(installer, "bundleConfiguration", bundles);
            Set(installer, "resourceIcons", resourceIcons);
            Set(installer, "chests", chests);
            Set(installer, "luckyWheel", luckyWheel);
            context.Installers = new MonoInstaller[] { installer };
            // Activating the object lets SceneContext wake and run the installer with the fields
            // set above.
            contextObject.SetActive(true);
            return context;
        }

        // Frames at 60 per second; realTime keeps them at the wall clock's pace (the servers' clock is real time).
        // With player, the player stand-in (Player.cs) presses what the unwritten scenes offer.
        public static void Run(float seconds, bool realTime = true, bool player = false)
        {
            // done never returns true, so all frames run and the result is ignored.
            RunUntil(() => false, seconds, realTime, player);
        }

        public static bool RunUntil(Func<bool> done, float maxSeconds, bool realTime = true, bool player = false)
        {
            var watch = Stopwatch.StartNew();
            // Seconds are rounded to whole frames, e.g. 2.5 s gives 150; zero or negative seconds
            // give no frames, as when Program passes a time already used up.
            int frames = (int)Math.Round(maxSeconds * 60f);
            // done is checked before each frame, so a condition already met runs no frame.
            for (int i = 0; i < frames && !done(); i++)
            {
                // Game time advances 1/60 s a frame whatever realTime is; only the sleeping
                // depends on it.
                Engine.Frame(1f / 60f);
                if (player)
                {
                    Player.Act(App);
                }
                // Each frame has a wall-clock target of (i+1)/60 s from the start, e.g. 1000 ms
                // after the 60th; at 980 ms elapsed the loop sleeps 20 ms. A late frame gets no
                // sleep, so the loop catches up instead of dropping frames; the cast drops the
                // fraction of a millisecond.
                double wait = (i + 1) * 1000.0 / 60.0 - watch.Elapsed.TotalMilliseconds;
                if (realTime && wait > 0)
                {
                    Thread.Sleep((int)wait);
                }
            }
            // done is asked once more, so a condition met on the last frame counts.
            return done();
        }

        // The app goes to the background and is closed: the game saves.
        public static void Stop()
        {
            // Pause is raised before quit, so whatever reacts to going to the background runs
            // first.
            Engine.Pause(true);
            Engine.Quit();
        }

        // One line on the game's state, for the console.
        public static string Summary()
        {
            // No App or no GameController yet both give "no game".
            var game = App != null ? App.GameController : null;
            if (game == null)
            {
                return "no game";
            }
            var state = game.GamingManager.State;
            var storage = state.BathyscapheModule.ResourceStorage;
            // Metres print without decimals, hold and oxygen with at most one.
            return $"travelled: {state.Journey.Kilometers} km {state.Journey.Meters:0} m; hold: {storage.TotalAmount.value.Value:0.#}; oxygen: {state.BathyscapheModule.OxygenStorage.Reserve:0.#} s";
        }

        // Sets a serialized field, as a scene or prefab file does.
        public static T Set<T>(T target, string field, object value)
        {
            // GetField with DeclaredOnly is called on each type up the chain, so a private field
            // declared on a base class is found too; the most derived declaration of the name
            // wins.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, flags);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return target;
                }
            }
            // The exception names the runtime type, not the last base class searched.
            throw new MissingFieldException(target.GetType().Name, field);
        }

        // GCConfig asset: data/GCConfig.json with the servers' base URL replaced; the engine objects it references
        // (the chronometer's params asset, RENRIRENFiles' default text assets) are made from it too.
        private static GCConfig LoadConfig(string serverUrl)
        {
            // The URL is replaced in the raw text before parsing, so every occurrence changes; a
            // trailing slash is trimmed, so "x/" and "x" both give "x".
            var text = File.ReadAllText(Path.Combine(Engine.DataPath, "GCConfig.json")).Replace(ConfigServer, serverUrl.TrimEnd('/'));
            var config = ScriptableObject.CreateInstance<GCConfig>();
            // JsonUtility fills the config's plain fields; the nested parts that are engine
            // objects are made separately from a second parse of the same text.
            JsonUtility.FromJsonOverwrite(text, config);
            var json = JsonNode.Parse(text);
            var timeParams = ScriptableObject.CreateInstance<TimeModuleParams>();
            // A missing chronometer or timeModuleParams key makes an indexer return null and this
            // line throw.
            JsonUtility.FromJsonOverwrite(json["chronometer"]["timeModuleParams"].ToJsonString(), timeParams);
            Set(config.Chronometer, "timeModuleParams", timeParams);
            // Each entry is a Resources path; Resources.Load gives null for a path it cannot find,
            // and that null stays in the array.
            var assets = json["renrirenFiles"]["defaultAssets"].AsArray().Select(p => Resources.Load<TextAsset>((string)p)).ToArray();
            Set(config.RENRIRENFiles, "defaultAssets", assets);
            // The boot scene's localizator asset: framework and clan texts from the game's Localization file.
            var localizator = Set(ScriptableObject.CreateInstance<I2Localizator>(), "localizationFileName", "Localization.txt");
            // One localizator instance is shared by the localization and clans configurations.
            Set(config.Localization, "localizator", localizator);
            Set(config.Clans.Configuration, "localizator", localizator);
            return config;
        }

        // One atlas bundle, used for every graphic scale.
        private static ScaleBundleStorage Storage(string bundle)
        {
            var storage = ScriptableObject.CreateInstance<ScaleBundleStorage>();
            // The JSON gives one entry at scale 3 whose path is bundles/ plus the name, e.g.
            // atlas_core loads from bundles/atlas_core.
            JsonUtility.FromJsonOverwrite($"{{\"bundles\":[{{\"scale\":3,\"bundle\":{{\"name\":\"{bundle}\",\"path\":\"bundles/{bundle}\"}}}}]}}", storage);
            return storage;
        }

        /// <summary>
        /// Builds one inactive screen under the loader with an active Spine child; its
        /// SkeletonGraphic gets a new, empty SkeletonDataAsset and is wired as
        /// smallBathyscapheSpine.
        /// </summary>
        private static T LoadingScreen<T>(GameObject loader, string name) where T : LoadingScreen
        {
            var screen = Child(loader, name, false).AddComponent<T>();
            var spine = Child(screen.gameObject, "Spine", true).AddComponent<SkeletonGraphic>();
            spine.skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            Set(screen, "smallBathyscapheSpine", spine);
            return screen;
        }

        /// <summary>
        /// Every root starts inactive so its Awake waits for activation; Start activates those
        /// still inactive after install.
        /// </summary>
        private static GameObject Root(string name)
        {
            var root = new GameObject(name);
            root.SetActive(false);
            return root;
        }

        /// <summary>
        /// Passing false to SetParent keeps the default local transform; active only sets the
        /// child's own flag, so an active child wakes with its root.
        /// </summary>
        private static GameObject Child(GameObject parent, string name, bool active)
        {
            var child = new GameObject(name);
            child.SetActive(active);
            child.transform.SetParent(parent.transform, false);
            return child;
        }
    }
}
