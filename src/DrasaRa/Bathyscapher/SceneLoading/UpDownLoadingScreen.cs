/*
 * Loading screen for vertical moves. SetParameters turns the given parameters into an up or down
 * direction. That direction chooses the Spine animation, pins the dial pointer to the top or
 * bottom edge and shows the matching arrow. For down, it also plays a sound through the
 * SoundManager that Zenject injects.
 */
using UnityEngine;
using Spine;
using Spine.Unity;
using Zenject;
using DrasaRa.Bathyscapher.Audio;

namespace DrasaRa.Bathyscapher.SceneLoading
{
  public sealed class UpDownLoadingScreen : LoadingScreen
  {
    [SerializeField] public RectTransform dialPointer;
    [SerializeField] public GameObject upArrow;
    [SerializeField] public GameObject downArrow;
    [SerializeField] public SkeletonGraphic smallBathyscapheSpine;
    [SerializeField] public string animationNameUp;
    [SerializeField] public string animationNameDown;
    [SerializeField] public float offset = 16;

    private SoundManager soundManager;

    public override LoaderType Type
    {
      get { return LoaderType.UpDown; }
    }

    [Inject]
    private void Inject(SoundManager soundManager) {
      this.soundManager = soundManager;
    }

    public override void SetParameters(LoaderParams loaderParams) 
    {
      // Parameters of any other type, or null, fall back to the shared down instance. The
      // direction is then found by comparing references with the static up and down instances.
      UpDownLoaderParams loadParams = loaderParams as UpDownLoaderParams;
      if(loadParams == null)
      {
        loadParams = UpDownLoaderParams.down;
      }

      smallBathyscapheSpine.Initialize(true);
      smallBathyscapheSpine.SetAllDirty();
      Spine.Animation walkCycle = smallBathyscapheSpine.SkeletonData.FindAnimation(loadParams == UpDownLoaderParams.up ? animationNameUp : animationNameDown);
      if (walkCycle != null)
        smallBathyscapheSpine.AnimationState.SetAnimation(0, walkCycle, true);

      // Max anchor, min anchor and pivot all get the same point: x is kept, and y is 1 for up or 0
      // for down. Together with the anchoredPosition y of 0 set in Start, this puts the pointer on
      // that edge.
      dialPointer.anchorMax = new Vector2(dialPointer.anchorMax.x, loadParams == UpDownLoaderParams.up ? 1 : 0);
      dialPointer.anchorMin = dialPointer.anchorMax;
      dialPointer.pivot = dialPointer.anchorMax;
      upArrow.SetActive(loadParams == UpDownLoaderParams.up);
      downArrow.SetActive(loadParams == UpDownLoaderParams.down);

      if(loadParams == UpDownLoaderParams.down)
        soundManager.Play(TypesOfSound.DownLoader, -1);

    }

    void Start() {
      dialPointer.anchoredPosition = new Vector2(dialPointer.anchoredPosition.x, 0);
    }
  }
}
