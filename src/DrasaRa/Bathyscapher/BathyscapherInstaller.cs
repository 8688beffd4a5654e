/*
 * Registers the scene's bindings in four groups: the model, scene components, assets and object
 * pools. Model parts are bound through methods that read AppController's GameController when
 * resolved, so nothing on the model side is touched while installing. Each part except
 * GameController itself goes through ?., so it resolves to null while there is no GameController.
 * Scene components are found in the hierarchy, assets are the serialized fields Boot fills, and
 * each pool instantiates one prefab field.
 */
using DrasaRa.Bathyscapher.Audio;
using DrasaRa.Bathyscapher.Model.Core;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Messaging;
using DrasaRa.Bathyscapher.Model.Shoping;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.Presentation;
using DrasaRa.Bathyscapher.Presentation.Game;
using DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes;
using DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration;
using DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration.BigFish;
using DrasaRa.Bathyscapher.Presentation.Game.Oceans.Rockfall;
using DrasaRa.Bathyscapher.Presentation.Game.UI;
using DrasaRa.Bathyscapher.Presentation.UI.DropItems;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using DrasaRa.Bathyscapher.SceneLoading;
using DrasaRa.Bathyscapher.ScriptableObjects.Bundles;
using DrasaRa.Bathyscapher.ViewModel;
using DrasaRa.Bathyscapher.ViewModel.UI;
using DrasaRa.Common.CameraUtils;
using TorroLor.Bundler;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher
{
	/// <summary>
	/// Joins the presentation to the model. The model exists only once AppController has
	/// initialised, so its parts are read from AppController each time they are resolved; scene
	/// objects are looked up in the loaded scenes when asked for, and assets and pool prefabs come
	/// from the fields.
	/// </summary>
	public class BathyscapherInstaller : MonoInstaller
	{
		/// <summary>
		/// Filled by Boot with App before the context wakes; every model binding reads through it.
		/// </summary>
		[SerializeField]
		private AppController appController;

		/// <summary>
		/// Bound as the instances in these fields; resourceIcons, chests and luckyWheel are bound
		/// by their own types.
		/// </summary>
		[Header("Assets")]
		[SerializeField]
		private BathyscapherBundleMetaConfiguration bundleConfiguration;
		[SerializeField]
		private ResourceIconContainer resourceIcons;
		[SerializeField]
		private ChestsContainer chests;
		[SerializeField]
		private LuckyWheelViewModelContainer luckyWheel;

		/// <summary>
		/// Each prefab is the source for its pool in BindPools; the pool instantiates it and uses
		/// the component of the field's type.
		/// </summary>
		[Header("Pool prefabs")]
		[SerializeField]
		private ResourceBehaviour resourcePrefab;
		[SerializeField]
		private BigResourceBehaviour bigResourcePrefab;
		[SerializeField]
		private SpiritOfResourceBehaviour spiritOfResourcePrefab;
		[SerializeField]
		private ScenicBehaviour scenicPrefab;
		[SerializeField]
		private BoxBehaviour boxPrefab;
		[SerializeField]
		private BubbleBehaviour bubblePrefab;
		[SerializeField]
		private RocketBehaviour rocketPrefab;
		[SerializeField]
		private RockBehaviour rockPrefab;
		[SerializeField]
		private BigFishBehaviour bigFishPrefab;
		[SerializeField]
		private StorageResourceBehaviour storageForegroundPrefab;
		[SerializeField]
		private StorageResourceBehaviour storageBackgroundPrefab;

		/// <summary>
		/// The four groups only register bindings; no lambda below runs until something is
		/// resolved.
		/// </summary>
		public override void InstallBindings()
		{
			BindModel();
			BindSceneObjects();
			BindAssets();
			BindPools();
		}

		private void BindModel()
		{
			Container.BindInstance(appController);
			// GameController is read without ?., so only appController itself has to be set here;
			// the other parts resolve to null while it has no GameController.
			Container.Bind<GameController>().FromMethod(() => appController.GameController);
			Container.Bind<GameConfiguration>().FromMethod(() => appController.GameController?.Configuration);
			Container.Bind<IGamingManager>().FromMethod(() => appController.GameController?.GamingManager);
			Container.Bind<IShopingManager>().FromMethod(() => appController.GameController?.ShopingManager);
			Container.Bind<TutorialManager>().FromMethod(() => appController.GameController?.TutorialManager);
			Container.Bind<MessagingManager>().FromMethod(() => appController.GameController?.MessagingManager);
			Container.Bind<ShortMessagingManager>().FromMethod(() => appController.GameController?.ShortMessagingManager);
		}

		private void BindSceneObjects()
		{
			// Each FromComponentInHierarchy binding needs one such component in the hierarchy when
			// resolved; Boot's scene holds SceneLoader, BundlerManager, SoundManager and
			// AudioMixerController.
			Container.Bind<SceneLoader>().FromComponentInHierarchy();
			Container.Bind<BundlerManager>().FromComponentInHierarchy();
			Container.Bind<SoundManager>().FromComponentInHierarchy();
			Container.Bind<AudioMixerController>().FromComponentInHierarchy();
			Container.Bind<ScreenSystem>().FromComponentInHierarchy();
			// The hub comes from the first ScreenHubSetup found, or is null when none exists.
			Container.Bind<IScreenHub>().FromMethod(() => FindObjectOfType<ScreenHubSetup>()?.Hub);
			// Requests for IScreenData get the OrthographicScaler component.
			Container.Bind<IScreenData>().To<OrthographicScaler>().FromComponentInHierarchy();
			Container.Bind<GlobalDiscreteTimer>().FromComponentInHierarchy();
			Container.Bind<SceneChanger>().FromComponentInHierarchy();
			Container.Bind<DropItemSystem>().FromComponentInHierarchy();
			Container.Bind<NotificationPointsMediator>().FromComponentInHierarchy();
			Container.Bind<RestoreBundleLoader>().FromComponentInHierarchy();
			Container.Bind<BathyscapheControlHandler>().FromComponentInHierarchy();
		}

		private void BindAssets()
		{
			// Bound only as IBundleConfiguration, so consumers must ask for the interface, not the
			// concrete class.
			Container.Bind<IBundleConfiguration>().FromInstance(bundleConfiguration);
			Container.BindInstance(resourceIcons);
			Container.BindInstance(chests);
			Container.BindInstance(luckyWheel);
		}

		private void BindPools()
		{
			// Each pool instantiates its prefab and groups the instances under a transform named
			// for the pool, e.g. Resources.
			Container.BindMemoryPool<ResourceBehaviour, ResourceBehaviourPool>().FromComponentInNewPrefab(resourcePrefab).UnderTransformGroup("Resources");
			Container.BindMemoryPool<BigResourceBehaviour, BigResourceBehaviourPool>().FromComponentInNewPrefab(bigResourcePrefab).UnderTransformGroup("BigResources");
			Container.BindMemoryPool<SpiritOfResourceBehaviour, SpiritOfResourcePool>().FromComponentInNewPrefab(spiritOfResourcePrefab).UnderTransformGroup("SpiritsOfResource");
			Container.BindMemoryPool<ScenicBehaviour, ScenicBehaviourPool>().FromComponentInNewPrefab(scenicPrefab).UnderTransformGroup("Scenics");
			Container.BindMemoryPool<BoxBehaviour, BoxBehaviourPool>().FromComponentInNewPrefab(boxPrefab).UnderTransformGroup("Boxes");
			Container.BindMemoryPool<BubbleBehaviour, BubbleBehaviourPool>().FromComponentInNewPrefab(bubblePrefab).UnderTransformGroup("Bubbles");
			Container.BindMemoryPool<RocketBehaviour, RocketBehaviourPool>().FromComponentInNewPrefab(rocketPrefab).UnderTransformGroup("Rockets");
			Container.BindMemoryPool<RockBehaviour, RockBehaviourPool>().FromComponentInNewPrefab(rockPrefab).UnderTransformGroup("Rocks");
			Container.BindMemoryPool<BigFishBehaviour, BigFishBehaviourPool>().FromComponentInNewPrefab(bigFishPrefab).UnderTransformGroup("BigFishes");
			// The two storage pools put their items under their own roots.
			Container.BindMemoryPool<StorageResourceBehaviour, StorageForegroundResourcePool>().FromComponentInNewPrefab(storageForegroundPrefab);
			// Both storage pools share the item type, so their distinct pool classes are what keep
			// the two bindings apart.
			Container.BindMemoryPool<StorageResourceBehaviour, StorageBackgroundResourcePool>().FromComponentInNewPrefab(storageBackgroundPrefab);
		}
	}
}
