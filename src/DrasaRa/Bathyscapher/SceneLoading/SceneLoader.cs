/*
 * Drives scene changes behind full-screen loading screens that sit on one persistent canvas.
 * LoadScene starts a coroutine that does the work in order. It shows the screen matching the
 * loader parameters and waits until that screen reports Showed. It then passes through an
 * intermediate loading scene, loads the target scene and pads the load to a minimum duration.
 * Finally it hides the screen, unless some object has asked to hold it. Holds are kept in a
 * requester set, and the last RequestHideLoader call hides the screen and clears isBusy. Screens
 * report hiding through an observable, and OnScreenHided then switches the canvas off. While
 * isBusy is set, further LoadScene calls return early unless forceLoad is set.
 */
using TorroLor;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DrasaRa.Bathyscapher.SceneLoading
{
  [RequireComponent(typeof(Canvas), typeof(CanvasGroup))]
  public class SceneLoader : MonoBehaviour
  {
    [SerializeField]
    private bool showOnStart;
    [Header("Loader screens")]
    [SerializeField]
    private LoadingScreen[] allScreens;
    [SerializeField]
    private float minDuration = 0.2f;
    [SerializeField]
    private float fadeTime = 0.2f;
    [Header("Scene names")]
    [SerializeField]
    private string validateScene = "Validate";
    [SerializeField]
    private string loadingScene = "Loading";
    [SerializeField]
    private string gameScene = "Game";
    [SerializeField]
    private string afloatScene = "Afloat";
    [SerializeField]
    private string transitScene = "Transit";
    [SerializeField]
    private string tutorialScene = "Tutorial";

    private Canvas canvas;
    private LoadingScreen activeScreen;
    private bool isBusy;
    private Coroutine loadRoutine;
    /// <summary>
    /// Kept so that a forced LoadScene can still run the callback of the coroutine it stops.
    /// </summary>
    private Block loadCallback;
    /// <summary>
    /// Objects that asked to keep the loader visible after a load. A second request from the same
    /// object adds nothing, so one RequestHideLoader call releases each requester.
    /// </summary>
    private HashSet<object> loaderHoldRequesters = new HashSet<object>();
    private UniRx.CompositeDisposable subscription = new UniRx.CompositeDisposable();

    private void Awake()
    {
      // The loader survives scene loads so that the same canvas and screens can cover both the
      // outgoing and the incoming scene. Subscriptions to each screen's hide event are collected
      // in subscription.
      DontDestroyOnLoad(gameObject);
      canvas = GetComponent<Canvas>();
      canvas.enabled = true;
      if (fadeTime <= 0)
      {
        fadeTime = 0.1f;
      }
      foreach (LoadingScreen screen in allScreens)
      {
        screen.TransitionTime = fadeTime;
        screen.OnScreenHided.Subscribe(OnScreenHided).AddTo(subscription);
      }
    }

    private void Start()
    {
      // With showOnStart, the standard screen is first hidden with true passed to Hide and then
      // shown again through ShowLoader. In every case the standard screen's GameObject ends up
      // active.
      if (showOnStart) {
        var allLoaderParams = StandartLoaderParams.standart;
        var screen = GetScreenForParams(allLoaderParams);
        screen.Hide(true);

        ShowLoader();
      }

      var loaderParams = StandartLoaderParams.standart;
      var loader = GetScreenForParams(loaderParams);
      loader.gameObject.SetActive(true);
    }

    public void LoadScene(SceneParams sceneParams, LoaderParams loaderParams = null, Block callback = null,
      bool forceLoad = false)
    {
      // forceLoad lets a new load start while isBusy is still set. An earlier LoadSceneAsync
      // coroutine is stopped, and its callback runs now so that its caller is not left waiting.
      if (forceLoad)
      {
        isBusy = false;
        if (loadRoutine != null)
        {
          StopCoroutine(loadRoutine);
          loadCallback.SafeInvoke();
        }
        loadRoutine = null;
      }

      // A null scene, or a load that is still running, makes the call return without starting
      // anything, and the callback is never run.
      if (sceneParams == null || isBusy)
      {
        return;
      }
      isBusy = true;
      loadCallback = callback;
      loadRoutine = StartCoroutine(LoadSceneAsync(sceneParams, loaderParams, callback));
    }

    public void ShowLoader(LoaderParams loaderParams = null, Block onComplete = null)
    {
      if (loaderParams == null)
      {
        loaderParams = StandartLoaderParams.standart;
      }

      var newScreen = GetScreenForParams(loaderParams);
      // A first load only makes the screen active and shows it. It does not call SetParameters,
      // does not hide a previous screen and does not enable the canvas.
      if (loaderParams.IsFirstLoad)
      {
        activeScreen = newScreen;
        newScreen.Show(onComplete);
        return;
      }

      // If the requested screen is already active, activeScreen is cleared first so that the
      // screen is not hidden right before it is shown again.
      if (activeScreen == newScreen)
      {
        activeScreen = null;
      }

      var oldScreen = activeScreen;
      activeScreen = newScreen;
      if (oldScreen != null)
      {
        oldScreen.Hide(false);
      }

      if (activeScreen != null)
      {
        activeScreen.SetParameters(loaderParams);
        activeScreen.Show(onComplete);
      }

      canvas.enabled = true;
    }

    public void HideLoader()
    {
      // Drops every hold. isBusy is cleared only when no load coroutine is running, so a load in
      // progress still blocks new LoadScene calls.
      loaderHoldRequesters.Clear();
      if (loadRoutine == null)
        isBusy = false;

      if (activeScreen != null)
      {
        activeScreen.Hide(false);
      }
    }

    public void RequestHoldLoader(object requester)
    {
      if (requester == null)
        return;

      loaderHoldRequesters.Add(requester);
    }

    public void RequestHideLoader(object requester)
    {
      if (requester == null)
        return;

      // Only a requester that actually holds the loader can release it. The screen hides when the
      // last requester leaves.
      if (!loaderHoldRequesters.Remove(requester))
        return;

      if (activeScreen != null && loaderHoldRequesters.Count == 0)
      {
        activeScreen.Hide(false);
        isBusy = false;
      }
    }

    private LoadingScreen GetScreenForParams(LoaderParams loaderParams)
    {
      // Returns the first screen whose Type matches, or null when none does. If two screens share
      // a type, the later one is never chosen.
      foreach (LoadingScreen screen in allScreens)
      {
        if (screen.Type == loaderParams.Type)
        {
          return screen;
        }
      }

      return null;
    }

    private string GetSceneNameForType(SceneType sceneType)
    {
      switch (sceneType)
      {
        case SceneType.Validate:
          return validateScene;
        case SceneType.Game:
          return gameScene;
        case SceneType.Afloat:
          return afloatScene;
        case SceneType.Transit:
          return transitScene;
        case SceneType.Tutorial:
          return tutorialScene;
        default:
          // Scene types without a case give null.
          return null;
      }
    }

    private void OnScreenHided(LoadingScreen screen)
    {
      // When screens are switched, the new screen is already active, so the old screen's hide
      // event leaves the canvas on. Only hiding the active screen, or any hide while no screen is
      // active, turns the canvas off.
      if (screen == activeScreen || activeScreen == null)
      {
        canvas.enabled = false;
        activeScreen = null;
      }
    }

    private IEnumerator LoadSceneAsync(SceneParams sceneParams, LoaderParams loaderParams, Block callback)
    {
      ShowLoader(loaderParams);
      // Waits frame by frame until the newly shown screen reports Showed, so the scene swap never
      // starts while the screen is still appearing.
      while (activeScreen.State != LoadingScreen.ScreenState.Showed)
      {
        yield return null;
      }

      // Holds placed before this point are dropped. Only holds requested during the scene loads
      // below keep the loader up.
      loaderHoldRequesters.Clear();
      // The intermediate scene is loaded first, replacing the current scene before the target
      // scene starts loading.
      yield return SceneManager.LoadSceneAsync(loadingScene);
      var endTime = Time.time + minDuration;

      string sceneName = GetSceneNameForType(sceneParams.SceneType);
      yield return SceneManager.LoadSceneAsync(sceneName);
      // Example: with minDuration 0.2, if the target load finishes 0.05 s after endTime was set,
      // the routine waits the remaining 0.15 s.
      if (Time.time < endTime)
      {
        yield return new WaitForSecondsRealtime(endTime - Time.time);
      }

      // If some object still holds the loader, the callback runs but the screen stays shown and
      // isBusy stays true. Both change only when RequestHideLoader releases the last hold or
      // HideLoader is called.
      if (loaderHoldRequesters.Count > 0)
      {
        loadRoutine = null;
        callback.SafeInvoke();
        yield break;
      }

      loadRoutine = null;
      activeScreen.Hide(false);
      isBusy = false;
      callback.SafeInvoke();
    }
  }

  /// <summary>
  /// Each subclass only fixes the SceneType, which GetSceneNameForType turns into a scene name.
  /// </summary>
  public abstract class SceneParams
  {
    public abstract SceneType SceneType { get; }
  }

  public sealed class ValidateSceneParams : SceneParams
  {
    public override SceneType SceneType
    {
      get { return SceneType.Validate; }
    }
  }

  public sealed class GameSceneParams : SceneParams
  {
    public override SceneType SceneType
    {
      get { return SceneType.Game; }
    }
  }

  public sealed class AfloatSceneParams : SceneParams
  {
    public override SceneType SceneType
    {
      get { return SceneType.Afloat; }
    }
  }

  public sealed class TransitSceneParams : SceneParams
  {
    public override SceneType SceneType
    {
      get { return SceneType.Transit; }
    }
  }

  public sealed class TutorialSceneParams : SceneParams
  {
    public override SceneType SceneType
    {
      get { return SceneType.Tutorial; }
    }
  }
}
