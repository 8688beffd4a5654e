/*
 * Loads and shows the scenery for the current location's ocean. It streams the ocean's asset
 * bundle, sends its sprites, particle textures and big-fish skeleton to the layers and dispensers,
 * and fades a shared sprite material from transparent to white. While any heavy screen is open,
 * loading is suspended: the scenery is unloaded and this object adds itself as a loading blocker,
 * and closing all screens removes the blocker and loads again. Every UnloadOcean increments
 * loadCounter; the asynchronous steps capture that counter and drop their work when it changes.
 * Layer movement stops when oxygen runs out and resumes when oxygen appears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TorroLor;
using TorroLor.Bundler;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration;
using DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration.BigFish;
using DrasaRa.Bathyscapher.SceneLoading;
using DrasaRa.Bathyscapher.ViewModel.Game.Oceans;
using Spine.Unity;
using UnityEngine;
using Zenject;
using Ocean = DrasaRa.Bathyscapher.ViewModel.Game.Oceans.Ocean;
using Screen = DrasaRa.Bathyscapher.Presentation.UI.Screens.Screen;
using UniRx;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans
{
	/// <summary>
	/// Presenter механизма океана (/Locations/...)
	/// </summary>
	public class OceanPresenter : MonoBehaviour
	{
		[SerializeField] private string atlasPathTemplate = "Assets/Atlases/Locations/location_{0}/";
		[SerializeField] private string particlePathTemplate = "Assets/Textures/Locations/location_{0}";
		[SerializeField] private string bigFishPathTemplate = "Assets/Spines/Locations/location_{0}/fishes_SkeletonData.asset";
		
		[SerializeField] private Camera oceanCamera;
		[SerializeField] private LayerPresenter[] layers;
		[SerializeField] private ScenicDispencer scenicDispencer;
		[SerializeField] private BigFishDispencer bigFishDispencer;
		[SerializeField] private BasicResourceDispencer[] resourceDispencers;
		[SerializeField] private BoxDispencer boxDispencer;
		[SerializeField] private FishParticleSystem fishParticleSystem;
		[SerializeField] private Material spriteMaterial;

		private Color defaultMaterialColor;

		private SceneLoader sceneLoader;
		private BundlerManager bundler;
		private BundleConfiguration oceanBundleConfig;
		private ScreenSystem screenSystem;
		
		private BackgroundPresenter background;
		private PatchPresenter patch;
		
		private EntitiesContainer<Ocean> oceans;
		private Ocean ocean;
		private int currentOceanIndex = 1;

		private bool firstReload;
		
		/// <summary>
		/// A set: adding the same blocker twice counts once, and one Remove clears it. This
		/// presenter uses itself as its own blocker.
		/// </summary>
		private HashSet<object> loadingBlockers = new HashSet<object>();

		private bool disposed;
		private bool loaded;
		private int loadCounter;

		private IBundleProxy currentBundle;

		private CompositeDisposable subscription = new CompositeDisposable();
		
		private LevelProcessor levelProcessor;
		private BathyscapheModule bathyscapheModule;
		private TutorialManager tutorialManager;
		private GameConfiguration config;
		
		public bool LoadingBlocked => loadingBlockers.Count > 0;
		
		private Coroutine showOceanRoutine;

		[Inject]
		private void Inject(
			GameConfiguration config, IGamingManager gamingManager, SceneLoader sceneLoader, ScreenSystem screenSystem,
			BundlerManager bundler, IBundleConfiguration bundleConfig, TutorialManager tutorialManager)
		{
			this.sceneLoader = sceneLoader;
			this.config = config;
			this.oceans = config.collections.oceans;
			this.levelProcessor = gamingManager.State.Journey.LevelProcessor;
			this.bathyscapheModule = gamingManager.State.BathyscapheModule;
			
			this.bundler = bundler;
			oceanBundleConfig = bundleConfig.OceanConfiguration;

			this.screenSystem = screenSystem;
			this.tutorialManager = tutorialManager;
		}

		private void Awake()
		{
			background = GetComponentInChildren<BackgroundPresenter>();
			patch = GetComponentInChildren<PatchPresenter>();
			// The loader stays held until RequestHideLoader runs. That happens after the first
			// fade-in, or at once when loading is blocked at start.
			sceneLoader.RequestHoldLoader(this);
		}

		private void Start()
		{
			currentOceanIndex = config.collections.locations.GetOceanIdById(levelProcessor.MetaLevel.LocationId);
			
			// Saved so OnDestroy can restore the shared material, which this presenter fades.
			defaultMaterialColor = spriteMaterial.color;

			for (int i = 0; i < layers.Length; i++)
			{
				layers[i].SpriteMaterial = spriteMaterial;
			}

			background.RendersMaterial = spriteMaterial;
			
			bathyscapheModule.OxygenStorage.OnOxygenAppear.Subscribe(_ =>
			{
				SetLayersMove(true);
			}).AddTo(subscription);
			
			bathyscapheModule.OxygenStorage.OnOxygenEmpty.Subscribe(_ =>
			{
				SetLayersMove(false);
			}).AddTo(subscription);

			// Layers move at start if oxygen remains, and in any case while the basic tutorial is
			// incomplete.
			SetLayersMove(!bathyscapheModule.OxygenStorage.IsEmpty || !tutorialManager.State.BasicTutorialCompleted);

			// With no oceans configured, there are no screen subscriptions, no load and no setup
			// of the resource dispensers.
			if (oceans == null || oceans.Count == 0) return;

			screenSystem.OnScreenOnTop.Subscribe(OnScreenOnTop).AddTo(subscription);
			screenSystem.OnAllScreenClosed.Subscribe(_ => OnAllScreensClosed()).AddTo(subscription);

			if (screenSystem.IsHasAnyHeavyScreen)
			{
				AddLoadingBlocker(this);
			}

			if (!LoadingBlocked)
			{
				UnloadOcean();
				SetOcean(oceans.GetById(currentOceanIndex), true);
			}
			else
			{
				// While blocked, the ocean is only remembered for a later TryToLoadOcean, and the
				// loader is released without loading.
				ocean = oceans.GetById(currentOceanIndex);
				sceneLoader.RequestHideLoader(this);
			}

			for (int i = 0; i < resourceDispencers.Length; i++)
			{
				resourceDispencers[i].Setup();
			}
		}
		
		private void OnDestroy()
		{
			disposed = true;

			spriteMaterial.color = defaultMaterialColor;

			RxUtils.SafeUnsubscribe(ref subscription);
			
			if (currentBundle != null)
			{
				bundler.UnloadAssetBundle(currentBundle);
			}
		}
		
		public void AddLoadingBlocker(object blocker)
		{
			if (blocker == null) return;
			loadingBlockers.Add(blocker);
		}
		
		public void RemoveLoadingBlocker(object blocker)
		{
			if (blocker == null) return;
			loadingBlockers.Remove(blocker);
		}
		
		public void UnloadOcean()
		{
			loadCounter++;
			
			spriteMaterial.color = new Color(1, 1, 1, 0);

			scenicDispencer.Reset();
			bigFishDispencer.Reset();
			fishParticleSystem.Reset();

			foreach (LayerPresenter layer in layers)
			{
				layer.Reset();
			}

			loaded = false;
		}

		public bool TryToLoadOcean(Block onSuccess = null)
		{
			if (LoadingBlocked)
				return false;
			
			ReloadCurrentOcean(onSuccess);
			return true;
		}
		
		/// <summary>
		/// Bypasses the blockers; when already loaded, it only invokes the callback.
		/// </summary>
		public void ForcedLoadOcean(Block onSuccess)
		{
			if (loaded)
			{
				onSuccess?.SafeInvoke();
				return;
			}

			ReloadCurrentOcean(onSuccess);
		}
		
		/// <summary>
		/// Re-runs the heavy-screen check without a screen argument.
		/// </summary>
		public void Check()
		{
			OnScreenOnTop(null);
		}
		
		public void ChangeSpeed(float value)
		{
			foreach (var layer in layers)
			{
				layer.ChangeSpeed(value);
			}
		}

		private void OnScreenOnTop(Screen screen)
		{
			// newState says whether the scenery may show. If loaded under a heavy screen, it
			// unloads and blocks. If unloaded with no heavy screen, it tries a load, which still
			// returns false while any blocker remains, including this object's own, which only
			// OnAllScreensClosed removes.
			bool newState = !screenSystem.IsHasAnyHeavyScreen;
			
			if (loaded && !newState)
			{
				UnloadOcean();
				AddLoadingBlocker(this);
			}
			else if (!loaded && newState)
			{
				TryToLoadOcean();
			}
		}

		private void OnAllScreensClosed()
		{
			if (!loaded)
			{
				RemoveLoadingBlocker(this);
				TryToLoadOcean();
			}
		}

		private void ReloadCurrentOcean(Block onSuccess = null)
		{
			SetOcean(ocean, false, onSuccess);
		}

		private void SetOcean(Ocean ocean, bool firstReload, Block onSuccess = null)
		{
			this.ocean = ocean;
			this.firstReload = firstReload;
			
			if (showOceanRoutine != null)
			{
				// Only one show routine is kept; starting a new one stops the previous one.
				StopCoroutine(showOceanRoutine);
			}

			showOceanRoutine = StartCoroutine(ReloadOcean(ocean, onSuccess));
			// loaded turns true when a load starts, not when it ends; OnScreenOnTop and
			// ForcedLoadOcean read it that way.
			loaded = true;
		}

		private IEnumerator ReloadOcean(Ocean ocean, Block onSuccess)
		{
			if (ocean == null) yield break;

			BundleInfo bundleInfo = oceanBundleConfig[ocean.Id];
			
			if (bundleInfo == null) yield break;

			// UnloadOcean here also increments loadCounter, which makes any resource pass still in
			// progress stop.
			LeanTween.cancel(gameObject);

			UnloadOcean();

			// Patch and camera colors are applied before the bundle arrives.
			patch.UpdateView(ocean.PatchColor, ocean.PatchHeight);
			oceanCamera.backgroundColor = ocean.PatchColor;

			// The completion starts a separate coroutine that showOceanRoutine does not track.
			bundler.LoadAssetBundle(bundleInfo, (loadInfo) => StartCoroutine(OnBundleLoadFinished(loadInfo, onSuccess)));
		}

		private IEnumerator OnBundleLoadFinished(BundleLoadInfo loadInfo, Block onSuccess)
		{
			// The bundle can arrive after this object is destroyed; then the newly loaded bundle is
			// released and nothing is set up.
			if (disposed)
			{
				if (loadInfo.bundle != null)
				{
					bundler.UnloadAssetBundle(loadInfo.bundle);
				}

				yield break;
			}

			currentBundle = loadInfo.bundle;

			// Captured before the resource pass; if UnloadOcean runs in the meantime, the counters
			// differ and setup stops.
			int counter = loadCounter;
			yield return SetupResources(counter);
			if (counter != loadCounter) yield break;

			scenicDispencer.Setup();
			bigFishDispencer.Setup();
			fishParticleSystem.Setup();

			for (int i = 0; i < layers.Length; i++)
			{
				// Layers beyond LayersCount get no data and remain in the reset state left by
				// UnloadOcean.
				if (i < ocean.LayersCount)
				{
					LayerPresenter layer = layers[i];

					layer.data = ocean[i];
					layer.Setup();
				}
			}
			
			// Fades from the current color, which is transparent after UnloadOcean, to white over
			// 0.3 s with progress clamped at 1. Frames of 0.1 s give progress of about 0.33, 0.67,
			// 1, and the loop ends once the timer passes 0.3.
			float showTimer = 0;
			float showTime = 0.3f;
			Color startColor = spriteMaterial.color;

			while (showTimer <= showTime)
			{
				showTimer += Time.deltaTime;
				float progress = showTimer/showTime;
				if (progress > 1)
				{
					progress = 1;
				}
				
				spriteMaterial.color = Color.Lerp(startColor, Color.white, progress);
				yield return null;
			}

			if (firstReload)
			{
				sceneLoader.RequestHideLoader(this);
			}

			onSuccess?.SafeInvoke();
		}

		private IEnumerator SetupResources(int counter)
		{
			if (counter != loadCounter) yield break;

			// Names are lowercased and matched against the lowercased templates. Names under the
			// atlas prefix load every sprite sub-asset, names under the particle prefix load a
			// texture, and only the exact big-fish path loads the skeleton data.
			var assetNames = currentBundle.GetAllAssetNames();

			string atlasPath = string.Format(atlasPathTemplate, ocean.Id).ToLowerInvariant();
			string particlePath = string.Format(particlePathTemplate, ocean.Id).ToLowerInvariant();
			string bigFishPath = string.Format(bigFishPathTemplate, ocean.Id).ToLowerInvariant();

			List<Sprite> sprites = new List<Sprite>();

			foreach (var name in assetNames)
			{
				if (counter != loadCounter) yield break;

				var lowerName = name.ToLowerInvariant();

				if (lowerName.StartsWith(atlasPath)) // sprites
				{
					var request = currentBundle.LoadAssetWithSubAssetsAsync<Sprite>(name);
					yield return request;

					foreach (var mock in request.allAssets)
					{
						sprites.Add(mock as Sprite);
					}
				}
				else if (lowerName.StartsWith(particlePath)) // particles
				{
					var request = currentBundle.LoadAssetAsync<Texture>(name);
					yield return request;

					fishParticleSystem.AddTexture(request.asset as Texture);
				}
				else if (lowerName.Equals(bigFishPath)) // big fish
				{
					var request = currentBundle.LoadAssetAsync<SkeletonDataAsset>(name);
					yield return request;

					bigFishDispencer.SkeletonData = request.asset as SkeletonDataAsset;
				}

				// Yields a frame after every asset name, whether or not it matched.
				yield return null;
			}

			if (counter != loadCounter) yield break;

			// Sprites are sorted only when all assets have loaded and the counter still matches.
			SortSprites(sprites);
		}

		private void SortSprites(List<Sprite> sprites)
		{
			List<Sprite> backgroundSprites = new List<Sprite>();
			
			foreach (var sprite in sprites)
			{
				// The text before the first '-' picks the target: "0" goes to the background, "sw"
				// to the scenic dispenser, and a number n to layer n−1, so "3-rock" lands in
				// layers[2]. Numbers past the layer count and other text are skipped.
				string id = sprite.name.Split('-')[0];
				
				if (id.Equals("0"))
				{
					backgroundSprites.Add(sprite);
				}
				else if (id.Equals("sw"))
				{
					scenicDispencer.AddSprite(sprite);
				}
				else if (int.TryParse(id, out int index))
				{
					index--;
					if (index >= layers.Length) continue;
					
					layers[index].AddSprite(sprite);
				}
			}

			// Replaces the background's sprite list on every sort.
			background.Sprites = backgroundSprites;
		}

		private void SetLayersMove(bool onMove)
		{
			for (int i = 0; i < layers.Length; i++)
			{
				layers[i].OnMove = onMove;
			}
		}
	}

}
