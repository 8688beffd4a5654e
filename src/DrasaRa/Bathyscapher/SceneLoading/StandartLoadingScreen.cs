/*
 * Standard loading screen. It picks a logo by system language and delays its very first Show by
 * showingTime seconds before reporting Showed. Each time parameters are applied, it loops a Spine
 * animation.
 */
using TorroLor;
using UnityEngine;
using UnityEngine.UI;
using Spine;
using Spine.Unity;

namespace DrasaRa.Bathyscapher.SceneLoading
{
  public sealed class StandartLoadingScreen : LoadingScreen
  {  
    [SerializeField] GameObject ruLogo;
    [SerializeField] GameObject enLogo;
    [SerializeField] private float showingTime = 3;

    [SerializeField] public SkeletonGraphic smallBathyscapheSpine;
    [SerializeField] public string animationName;

    private bool initialized;
    private bool firstShow = true;

    public override LoaderType Type
    {
      get { return LoaderType.Standart; }
    }

    void Start() {
      // A Russian system language turns on ruLogo, and any other language turns on enLogo. State
      // starts as Showing, matching the first Show, which reports Showed only after its delay.
      ruLogo.SetActive(Application.systemLanguage == SystemLanguage.Russian);
      enLogo.SetActive(!ruLogo.activeSelf);

      State = ScreenState.Showing;
    }

    public override void Show(Block onComplete)
    {
      if(firstShow)
      {
        firstShow = false;
        // The delay is bound to this GameObject through LeanTween. Every later Show goes straight
        // to the base transition.
        LeanTween.delayedCall(this.gameObject,showingTime, () => {
          Showed(onComplete);
        });
      }
      else
      {
        base.Show(onComplete);
      }
    }

    public override void SetParameters(LoaderParams loaderParams) 
    {
      // The parameters are ignored. The skeleton is rebuilt, and animationName loops on track 0
      // when the skeleton data contains it.
      smallBathyscapheSpine.Initialize(true);
      smallBathyscapheSpine.SetAllDirty();
      Spine.Animation walkCycle = smallBathyscapheSpine.SkeletonData.FindAnimation(animationName);
      if (walkCycle != null)
        smallBathyscapheSpine.AnimationState.SetAnimation(0, walkCycle, true);
    }

    protected override void OnAppInitialized(AppController appController)
    {
      initialized = appController.IsInitialized;
      base.OnAppInitialized(appController);
    }
  }
}
