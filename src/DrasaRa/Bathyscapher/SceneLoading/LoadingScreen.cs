using System;
using TorroLor;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher.SceneLoading
{
  /// <summary>
  /// Base of the screens SceneLoader puts over a scene switch. Show fades the screen in over
  /// TransitionTime and reports Showed; Hide fades it out (or drops it at once) and then turns the
  /// object off and reports OnScreenHided.
  /// </summary>
  [RequireComponent(typeof(CanvasGroup))]
  public abstract class LoadingScreen : MonoBehaviour
  {
    public enum ScreenState
    {
      Showing,
      Showed,
      Hiding,
      Hided
    }

    private CanvasGroup canvasGroup;
    private readonly Subject<LoadingScreen> onScreenHided = new Subject<LoadingScreen>();

    public abstract LoaderType Type { get; }

    public float TransitionTime { get; set; }

    public ScreenState State { get; protected set; }

    public IObservable<LoadingScreen> OnScreenHided
    {
      get { return onScreenHided; }
    }

    private CanvasGroup CanvasGroup
    {
      get { return canvasGroup ?? (canvasGroup = GetComponent<CanvasGroup>()); }
    }

    private void Awake()
    {
      // The app may finish initializing before or after this screen wakes up; both reach the hook.
      var appController = FindObjectOfType<AppController>();
      if (appController == null)
        return;

      appController.OnInitalizeComplete.Subscribe(OnAppInitialized).AddTo(this);
      if (appController.IsInitialized)
        OnAppInitialized(appController);
    }

    private void OnDestroy()
    {
      LeanTween.cancel(gameObject);
    }

    public virtual void SetParameters(LoaderParams loaderParams)
    {
    }

    public virtual void Show(Block onComplete)
    {
      LeanTween.cancel(gameObject);
      State = ScreenState.Showing;
      gameObject.SetActive(true);
      LeanTween.alphaCanvas(CanvasGroup, 1, TransitionTime).setOnComplete(() => Showed(onComplete));
    }

    protected void Showed(Block onComplete)
    {
      State = ScreenState.Showed;
      onComplete.SafeInvoke();
    }

    /// <summary>
    /// Hiding at once keeps the alpha, so the screen shows again as soon as it is turned on.
    /// </summary>
    public virtual void Hide(bool immediately)
    {
      LeanTween.cancel(gameObject);
      State = ScreenState.Hiding;
      if (immediately)
      {
        Hided();
        return;
      }

      LeanTween.alphaCanvas(CanvasGroup, 0, TransitionTime).setOnComplete(Hided);
    }

    protected virtual void OnAppInitialized(AppController appController)
    {
    }

    private void Hided()
    {
      State = ScreenState.Hided;
      gameObject.SetActive(false);
      onScreenHided.OnNext(this);
    }
  }
}
