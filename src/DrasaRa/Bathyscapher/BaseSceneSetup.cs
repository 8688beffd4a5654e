/*
 * Boot step that chooses and loads the first scene. Awake finds the SceneLoader and AppController
 * and subscribes to app initialization; when that completes, the base bundles load and their
 * callback runs StartGame. Start also calls StartGame if the app is already initialized and
 * StartGame has not run yet. StartGame tries the tutorial flags first, then the empty oxygen
 * storage, then a new journey location, and uses the game scene when none of them applies.
 */
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.SceneLoading;
using UnityEngine;
using UniRx;
using System;

namespace DrasaRa.Bathyscapher
{
	public class BaseSceneSetup : MonoBehaviour
	{
		private AppController appController;
		private SceneLoader sceneLoader;

		/// <summary>
		/// Set first thing in StartGame; Start reads it so it won't start the game again.
		/// </summary>
		private bool redirected;
		private IDisposable subscription;

		private void Awake()
		{
			sceneLoader   = FindObjectOfType<SceneLoader>();
			appController = FindObjectOfType<AppController>();
			
			subscription = appController
							.OnInitalizeComplete
							.Subscribe(_ => LoadBaseBundles());
		}

		private void Start()
		{
			if(!redirected && appController.IsInitialized)
				StartGame();
		}

		private void OnDestroy()
		{
			RxUtils.SafeUnsubscribe(ref subscription);
		}

		private void LoadBaseBundles()
		{
			BaseBundleLoader loader = FindObjectOfType<BaseBundleLoader>();
			loader.LoadBaseBundles(StartGame);
		}

		private void StartGame()
		{
			redirected = true;
			var gaming   = appController.GameController.GamingManager.State;
			var storage  = gaming.BathyscapheModule.OxygenStorage;
			var levelPrc = gaming.Journey.LevelProcessor;
			var journey  = gaming.Journey;
			var manager  = appController.GameController.TutorialManager;

			SceneParams parameters;


			// The tutorial flags come before oxygen and journey, so tutorial progress wins; for
			// example, a finished first dive with no first afloat opens the afloat scene whatever
			// the oxygen level.
			if(!manager.State.FirstDiveCompleted)
			{
				parameters = new TutorialSceneParams();
			}
			else if(!manager.State.FirstAfloat)
			{
				parameters = new AfloatSceneParams();
			}
			else if(!manager.State.BasicTutorialCompleted)
			{
				parameters = new GameSceneParams();
			}
			else if(storage.IsEmpty)
			{
				parameters = new AfloatSceneParams();
			}
			else if(journey.NewLocation)
			{
				parameters = new TransitSceneParams();
			}
			else
			{
				parameters = new GameSceneParams();
			}
			// The scene is loaded with the first standard loader params and a null fourth
			// argument.
			sceneLoader.LoadScene(parameters, StandartLoaderParams.first, null, false);
		}
	}
}
