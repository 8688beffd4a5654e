/*
 * Only one instance acts at a time. The first instance holds the persistent loader and waits for
 * AppController initialization if needed. It then picks the Transit, Afloat or Game scene,
 * force-loads it and destroys itself in the load callback. Any instance that starts while a
 * validator is active destroys itself immediately.
 */
using TorroLor;
using DrasaRa.Bathyscapher.Audio;
using DrasaRa.Bathyscapher.Model;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.Presentation;
using DrasaRa.Bathyscapher.SceneLoading;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher
{
  public class ValidateSceneSetup : MonoBehaviour
  {
    /// <summary>
    /// Static, so it is shared by every instance. It is cleared only in the active instance's
    /// OnDestroy.
    /// </summary>
    private static bool hasActiveValidator;

    private bool isActiveValidator;
    private SceneLoader sceneLoader;
    private bool redirected;

    private void Start()
    {
      if (hasActiveValidator)
      {
        Destroy(gameObject);
        return;
      }
      
      isActiveValidator = true;
      hasActiveValidator = true;

      sceneLoader = FindObjectOfType<SceneLoader>();
      var appController = FindObjectOfType<AppController>();
      // The hold keeps the loader up while initialization is pending. The load coroutine later
      // clears all holds once its screen is shown.
      sceneLoader.RequestHoldLoader(this);
      if (appController.IsInitialized)
      {
        LoadGameScene(appController);
      }
      else
      {
        // LoadGameScene runs either right away or later from the initialization event. The
        // redirected flag stops it from loading twice.
        appController.OnInitalizeComplete.Subscribe(LoadGameScene);
      }
      
      DontDestroyOnLoad(this);
    }

    private void OnDestroy()
    {
      if (isActiveValidator)
      {
        sceneLoader.RequestHideLoader(this);
        hasActiveValidator = false;
      }
    }

    private void LoadGameScene(AppController appController)
    {
      if (!isActiveValidator || redirected)
        return;
      redirected = true;

      var tutorialManager = appController.GameController.TutorialManager;
      var gamingManager = appController.GameController.GamingManager;
      var oxyStorage = appController.GameController.GamingManager.State.BathyscapheModule.OxygenStorage;

      SceneParams sceneParams;
      // Order matters: Transit wins even when oxygen is empty. Otherwise Afloat is chosen for an
      // empty oxygen storage, and Game is the fallback.
      if (tutorialManager.State.BasicTutorialCompleted && gamingManager.State.Journey.NewLocation)
      {
        sceneParams = new TransitSceneParams();
      }
      else if (oxyStorage.IsEmpty)
      {
        sceneParams = new AfloatSceneParams();
      }
      else
      {
        sceneParams = new GameSceneParams();
      }

      // forceLoad stops any load already in progress so that this redirect starts. The callback
      // destroys this object once the target scene has loaded.
      sceneLoader.LoadScene(sceneParams, callback: () => Destroy(gameObject), forceLoad: true);
    }
  }
}
