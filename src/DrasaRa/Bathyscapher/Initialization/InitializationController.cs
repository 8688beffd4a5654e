/*
 * Runs two startups that can't overlap. Core startup calls BBGC.Initialize, and its callback
 * publishes OnCoreInitialized. Game startup is a chain that checks configuration, save manager,
 * game cache and bundler in that fixed order; each step, when done, calls CheckNextInitializeStep
 * again. A step whose check is disabled or already satisfied is skipped. The run reports Success,
 * GameCacheError or BundlerCacheError on OnGameInitializeStepChanged. The bundler is the only step
 * that waits for an event. While either run is active, both Initialize methods and the check-flag
 * setters are ignored.
 */
using TorroLor;
using TorroLor.Bundler;
using TorroLor.Chronometer;
using TorroLor.GameCore;
using TorroLor.GameCore.Features;
using TorroLor.GameCore.Graphic;
using TorroLor.Resolutor;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Saving;
using DrasaRa.Bathyscapher.Resources;
using UnityEngine;
using UniRx;
using Zenject;

namespace DrasaRa.Bathyscapher.Initialization
{
	public class InitializationController
	{
		public GameConfiguration Configuration { get; private set; }
		public GameResourceCache GameCache { get; private set; }
		public BundlerManager Bundler { get; private set; }
		public SaveManager SaveManager { get; private set; }
		
		private bool isOnCoreInitialization;
		private bool isOnGameInitialization;
		private bool isSaveCheckEnabled = true;
		private bool isBundlerCheckEnabled = true;
		private bool isCacheCheckEnabled = true;
		private bool isConfigCheckEnabled = true;

		private Subject<Null> onCoreInitialized = new Subject<Null>();
		private Subject<InitializationStep> onGameInitializeStepChanged = new Subject<InitializationStep>();

		/// <summary>
		/// True while either run is active; it guards both Initialize methods and every setter
		/// below.
		/// </summary>
		public bool IsOnInitialization
		{
			get
			{
				return isOnCoreInitialization || isOnGameInitialization;
			}
		}

		public System.IObservable<Null> OnCoreInitialized
		{
			get
			{
				return onCoreInitialized;
			}
		}

		public System.IObservable<InitializationStep> OnGameInitializeStepChanged
		{
			get
			{
				return onGameInitializeStepChanged;
			}
		}
	
		public bool IsConfigCheckEnabled
		{
			get
			{
				return isConfigCheckEnabled;
			}
			set
			{
				// Ignored during a run, so the checks can't change under a running chain.
				if (IsOnInitialization) { return; }

				isConfigCheckEnabled = value;
			}
		}

		public bool IsBundlerCheckEnabled
		{
			get
			{
				return isBundlerCheckEnabled;
			}
			set
			{
				if (IsOnInitialization) { return; }

				isBundlerCheckEnabled = value;
			}
		}

		public bool IsCacheCheckEnabled
		{
			get
			{
				return isCacheCheckEnabled;
			}
			set
			{
				if (IsOnInitialization) { return; }

				isCacheCheckEnabled = value;
			}
		}

		public bool IsSaveCheckEnabled
		{
			get
			{
				return isSaveCheckEnabled;
			}
			set
			{
				if (IsOnInitialization) { return; }

				isSaveCheckEnabled = value;
			}
		}

		/// <summary>
		/// A disabled check counts as done: with IsConfigCheckEnabled false the chain skips
		/// configuration and Configuration stays null.
		/// </summary>
		public bool IsConfigInitialized
		{
			get
			{
				return !IsConfigCheckEnabled || Configuration != null;
			}
		}

		public bool IsBundlerInitialized
		{
			get
			{
				return !IsBundlerCheckEnabled || (Bundler != null && Bundler.CachePrepared);
			}
		}

		public bool IsCacheInitialized
		{
			get
			{
				return !IsCacheCheckEnabled || (GameCache != null && GameCache.State == CacheState.Initialized);
			}
		}

		/// <summary>
		/// Not part of the chain and has no enable flag; it only reads TimeModule.IsValid.
		/// </summary>
		public bool IsChronometerInitialized
		{
			get
			{
				return TimeModule.IsValid;
			}
		}

		public bool IsSaveManagerInitialized
		{
			get
			{
				return !IsSaveCheckEnabled || SaveManager != null;
			}
		}

		public void InitializeCore(FeaturesInitData initData)
		{
			// A call during either run is dropped without error.
			if (IsOnInitialization) { return; }

			isOnCoreInitialization = true;
			// The core flag stays set until BBGC calls CoreInitialized.
			BBGC.Initialize(initData, CoreInitialized);
		}

		public void InitializeGame()
		{
			if (IsOnInitialization) { return; }

			isOnGameInitialization = true;
			// The first steps run at once inside this call; control returns when the bundler step
			// starts waiting or the run ends.
			CheckNextInitializeStep();
		}

		private void CoreInitialized()
		{
			isOnCoreInitialization = false;
			onCoreInitialized.OnNext(null);
		}

		/// <summary>
		/// For example, with every check enabled and nothing ready, this runs configuration, then
		/// save manager, then cache, then starts the bundler and returns; the bundler's finish
		/// event calls back here to report Success.
		/// </summary>
		private void CheckNextInitializeStep()
		{
			if (!IsConfigInitialized)
			{
				InitializeConfiguration();
			}
			else if (!IsSaveManagerInitialized)
			{
				InitializeSaveManager();
			}
			else if (!IsCacheInitialized)
			{
				InitializeGameCache();
			}
			else if (!IsBundlerInitialized)
			{
				InitializeBundler();
			}
			else
			{
				// The game-init flag is cleared on success or on bundler error, so the setters
				// and later init calls work again once the run has ended.
				isOnGameInitialization = false;
				onGameInitializeStepChanged.OnNext(new InitializationStep(InitGameState.Success));
			}
		}

		private void InitializeConfiguration()
		{
			// The configuration is built from the text of defaults.json in the RENRIRENFiles
			// feature.
			var defaultsJson = BBGC.Features.RENRIRENFiles().TextByName("defaults.json");
			Configuration = new GameConfiguration(defaultsJson);
			CheckNextInitializeStep();
		}

		private void InitializeSaveManager()
		{
			SaveManager = new SaveManager();
			CheckNextInitializeStep();
		}

		private void InitializeGameCache()
		{
			// If no GameResourceCache exists in the scene, GameCache is null and the check below
			// reports GameCacheError.
			GameCache = GameObject.FindObjectOfType<GameResourceCache>();
			// Core init waits for the caches; one still loading or failed here ends the run, as
			// asking the chain again would run this step again.
			if (!IsCacheInitialized)
			{
				isOnGameInitialization = false;
				onGameInitializeStepChanged.OnNext(new InitializationStep(InitGameState.GameCacheError));
				return;
			}
			CheckNextInitializeStep();
		}

		private void InitializeBundler()
		{
			Bundler = GameObject.FindObjectOfType<BundlerManager>();
			// The handler is attached before PrepareCache, so an event raised during that call is
			// not missed.
			Bundler.OnCachingStateChanged += OnBundlerStateChanged;
			Bundler.PrepareCache();
		}

		private void OnBundlerStateChanged(object sender, BundlerEventArgs args)
		{
			// Events that are neither an error nor finished are ignored and the run keeps waiting.
			if (args.HasError)
			{
				// The handler is removed in both branches so a later run doesn't attach a second
				// one.
				Bundler.OnCachingStateChanged -= OnBundlerStateChanged;
				isOnGameInitialization = false;
				onGameInitializeStepChanged.OnNext(new InitializationStep(InitGameState.BundlerCacheError));
			}
			else if (args.IsFinished)
			{
				Bundler.OnCachingStateChanged -= OnBundlerStateChanged;
				CheckNextInitializeStep();
			}
		}
	}
}
