/*
 * Bootstraps the game and keeps it running across scene loads. Awake keeps this object and the two
 * service objects alive between scenes, sets the frame rate and forces "." as the decimal
 * separator for the current thread. Start then runs a chain of stages: core features, game data,
 * creating the GameController, validating the local player, the GDPR check, and finally launch,
 * which sets IsInitialized and fires OnInitalizeComplete. A single subscription field holds
 * whichever stage's observer is current. A failed stage shows a localized error alert whose button
 * reruns that stage. Once initialized, Update ticks the game and pause and resume are forwarded,
 * with time revalidated on resume when it is no longer valid.
 */
using System;
using System.Collections;
using TorroLor;
using TorroLor.Chronometer;
using TorroLor.Clans.Controller.Fragments;
using TorroLor.GameCore;
using TorroLor.GameCore.Features;
using TorroLor.GameCore.Features.Alerts;
using TorroLor.GameCore.Features.BackPress;
using TorroLor.GameCore.Features.GDPR;
using TorroLor.GameCore.Features.Notifications;
using DrasaRa.Bathyscapher.Initialization;
using DrasaRa.Bathyscapher.Model.Analytics;
using DrasaRa.Bathyscapher.Model.Core;
using DrasaRa.Bathyscapher.Presentation;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using DrasaRa.Bathyscapher.SceneLoading;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher
{
	public class AppController : MonoBehaviour, IAppPauseListener, IAppResumeListener, IAppEventPriority
	{
		[SerializeField]
		private GameObject fabricObject;

		[SerializeField]
		private GameObject crashlyticsObject;

		[SerializeField]
		private ServiceCanvasController serviceCanvas;

		[Range(30, 60)]
		public int frameRate = 60;
		/// <summary>
		/// Found in Awake and used only when a resume finds the time module invalid.
		/// </summary>
		private SceneLoader loader;
		private bool isInitialized;
		private InitializationController initController;
		private Block initializationCallback;
		/// <summary>
		/// The one live subscription to initController progress; each stage releases it before
		/// storing a new one, and OnDestroy releases whatever is left.
		/// </summary>
		private IDisposable subscription;

		#region Event

		private Subject<AppController> onInitializeComplete = new Subject<AppController>();
		public IObservable<AppController> OnInitalizeComplete
		{
			get
			{
				return onInitializeComplete;
			}
		}

		#endregion

		#region Properties

		public GameController GameController
		{
			get;
			private set;
		}

		public bool IsInitialized
		{
			get
			{
				return isInitialized;
			}
			// Ignoring unchanged values makes OnInitalizeComplete fire only on a false-to-true
			// change, which can happen again after a resume revalidation.
			private set
			{
				if (isInitialized == value) return; 
				isInitialized = value; 
				if (isInitialized) 
					onInitializeComplete.OnNext(this);
			}
		}

		#endregion

		#region Implementation of IAppEventPriority

		int IAppEventPriority.Priority => 0;

		#endregion

		private void Awake()
		{
			DontDestroyOnLoad(this);
			DontDestroyOnLoad(fabricObject);
			DontDestroyOnLoad(crashlyticsObject);

			Application.targetFrameRate = frameRate;

			// The culture is cloned because the thread's culture may be read-only, and editing its
			// NumberFormat would then throw; afterwards "1.5" formats and parses with a dot.
			System.Globalization.CultureInfo culture = (System.Globalization.CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
			culture.NumberFormat.NumberDecimalSeparator = ".";
			System.Threading.Thread.CurrentThread.CurrentCulture = culture;

			loader = FindObjectOfType<SceneLoader>();
		}

		private void OnDestroy()
		{
			RxUtils.SafeUnsubscribe(ref subscription);
		}

		private void Start()
		{
			initController = new InitializationController();
			// The subscription is made before InitializeCore, so a completion signalled during
			// that call is still caught.
			subscription = initController.OnCoreInitialized.Subscribe(_ => OnCoreInitializeFinished());
			initController.InitializeCore(new FeaturesInitData
			{
				alertsRoot = serviceCanvas.Alerts,
                onError = OnErrorInitializeCore
			});
		}

		public void LaunchCoroutine(IEnumerator routine)
		{
			StartCoroutine(routine);
		}

		public void BreakCoroutine(IEnumerator routine)
		{
			if (routine == null) return;
			StopCoroutine(routine);
		}

		#region Fabric

		private void OnErrorInitializeCore(long code, string message)
		{
			AnalyticsManager.Instance.WarningGameInitError(code, message);
		}

		#endregion

		private void OnCoreInitializeFinished()
		{
			BBGC.Features.GetFeature<NotificationsFeature>().Inject(serviceCanvas.NotificationController);

			InitializeGameBase();
		}

		private void InitializeGameBase()
		{
			// Dropping the core subscription or a previous failed attempt's subscription keeps
			// retries from stacking handlers.
			RxUtils.SafeUnsubscribe(ref subscription);
			subscription = initController.OnGameInitializeStepChanged.Subscribe(OnGameInitializeStepChanged);
			initController.InitializeGame();
		}

		private void OnGameInitializeStepChanged(InitializationStep step)
		{
			// Only the first reported step is acted on, because both branches unsubscribe; on
			// failure the alert's button reruns InitializeGameBase, which subscribes again.
			if (step.IsSuccess)
			{
				RxUtils.SafeUnsubscribe(ref subscription);
				GameFullInitialize();
			}
			else
			{
				RxUtils.SafeUnsubscribe(ref subscription);
				ShowErrorAlert(InitializeGameBase);
			}
		}

		private void GameFullInitialize()
		{
			// On a retry after a failed player validation, the existing controller is reused
			// instead of building a second one.
			if (GameController == null)
			{
				GameController = new GameController(this, initController.Configuration, initController.SaveManager);
				GameController.LinkModel();
			}
			GameController.ValidateLocalPlayer(CheckGDRP, (c, m) =>
			{
				Debug.Log($"GameFullInitialize error. Code - \"{c}\"; Message - \"{m}\"");
				ShowErrorAlert(GameFullInitialize);
			});
		}

		private void CheckGDRP()
		{
			BBGC.Features.GetFeature<GDPRFeature>().CheckForGDPR(GameController.PlayerId, OnGDPRChecked);
		}

		/// <summary>
		/// Order matters: LaunchGame runs before IsInitialized turns true, so Update never ticks a
		/// game that has not launched.
		/// </summary>
		private void OnGDPRChecked()
		{
			var backPressFeature = BBGC.Features.GetFeature<BackPressFeature>();
			backPressFeature.Enable();
			backPressFeature.OnExit += OnApplicationQuit;

			GameController.LaunchGame();
			IsInitialized = true;
			
			BBGC.AppEvents.AddAppPauseListener(this);
			BBGC.AppEvents.AddAppResumeListener(this);
		}

		#region Clans

		internal void OpenClanFragmend(FragmentKind kind)
		{
			// Cancelling any fade started by ShowClans or HideClans stops a pending hide from
			// deactivating the group after it has been opened.
			LeanTween.cancel(serviceCanvas.ClanCanvasGroup.gameObject);
			serviceCanvas.ClanCanvasGroup.gameObject.SetActive(true);
			serviceCanvas.ClanCanvasGroup.alpha = 1f;
			BBGC.Features.Clans().Core.ShowFragment(serviceCanvas.ClansFragment, kind);
		}

		internal void OpenClans()
		{
            LeanTween.cancel(serviceCanvas.ClanCanvasGroup.gameObject);
			serviceCanvas.ClanCanvasGroup.gameObject.SetActive(true);
			serviceCanvas.ClanCanvasGroup.alpha = 1f;
			BBGC.Features.Clans().Core.Show(serviceCanvas.Clans);
		}

		internal void ShowClans()
        {
            LeanTween.cancel(serviceCanvas.ClanCanvasGroup.gameObject);
			serviceCanvas.ClanCanvasGroup.gameObject.SetActive(true);
			LeanTween.alphaCanvas(serviceCanvas.ClanCanvasGroup, 1f, 0.2f);
        }

		internal void HideClans()
        {
            LeanTween.cancel(serviceCanvas.ClanCanvasGroup.gameObject);
            // The group is deactivated only when the fade finishes, so a later cancel leaves it
            // active.
            LeanTween.alphaCanvas(serviceCanvas.ClanCanvasGroup, 0f, 0.2f).setOnComplete(() => {
				serviceCanvas.ClanCanvasGroup.gameObject.SetActive(false);
			});
        }

		#endregion

		#region MonoBehaviour

		private void Update()
		{
			// Ticking is skipped before launch and while a resume revalidation has set
			// IsInitialized back to false.
			if (!IsInitialized) return;
			GameController.Tick(Time.deltaTime);
		}

		#endregion

		#region Implementation of IAppPauseListener

		void IAppPauseListener.OnAppPaused()
		{
			if (!IsInitialized) return;
			GameController.OnPause(true);
		}

		#endregion

		#region Implementation of IAppResumeListener

		void IAppResumeListener.OnAppResumed()
		{
			if (!IsInitialized) return;
			// When the time is invalid, clearing IsInitialized stops ticking, pausing and quit
			// handling until validation succeeds and sets it back to true.
			if (TimeModule.IsValid)
				GameController.OnPause(false);
			else
			{
				IsInitialized = false;
				loader.LoadScene(new ValidateSceneParams(), callback: OnValidateSceneLoaded, forceLoad: true);
			}
		}

		private void OnValidateSceneLoaded()
		{
			TimeModule.OnChronometerUpdate += OnChronometerInitUpdate;
			TimeModule.Validate();
		}

		private void OnChronometerInitUpdate(object sender, ChronometerEventArgs args)
		{
			// The handler removes itself first, so it runs once for each Validate call; a retry
			// subscribes again through OnValidateSceneLoaded.
			TimeModule.OnChronometerUpdate -= OnChronometerInitUpdate;
			// Only Validated counts as success; every other event type goes to the error alert.
			switch (args.eventType)
			{
				case ChronometerEventType.Validated:
					GameController.OnPause(false);
					IsInitialized = true;
					break;

				default:
					OnChronometerInitFailed();
					break;
			}
		}

		private void OnChronometerInitFailed()
		{
			ShowErrorAlert(OnValidateSceneLoaded);
		}

		#endregion

		#region Error Management

		/// <summary>
		/// The callback is the stage to retry when the player presses the alert's button.
		/// </summary>
		private void ShowErrorAlert(Block callback)
		{
            var locUtils = LocalizationUtils.Instance;
            BBGC.Features.Alerts().AddAlert(new ErrorAlert(locUtils.GetString("BBGC_INIT_ERROR_TITLE"), locUtils.GetString("BBGC_INIT_ERROR_DESC"), locUtils.GetString("BBGC_INIT_ERROR_BTN"), callback));
		}

		#endregion

		#region Quit

		private void OnApplicationQuit()
		{
			// Reached both from Unity's quit message and from the back-press exit hook.
			if (!IsInitialized) return;
			GameController.OnQuit();
		}

		#endregion
	}
}
