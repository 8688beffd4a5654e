/*
 * Shows the repair background. On each enable it sizes a top filler to cover the screen above the
 * fixed-height background, then requests the Spine pack and applies its background and foreground
 * skeletons when the callback arrives. The request uses this component as its owner key and is
 * released on disable and again on destroy.
 */
using DrasaRa.Common.CameraUtils;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.UI
{
    
    [RequireComponent(typeof(RectTransform))]
    public class RepairBackgroundController : MonoBehaviour
    {

        [SerializeField]
        private SkeletonGraphic background;
        [SerializeField]
        private SkeletonGraphic foreground;
        [SerializeField]
        private string backgroundAnim = "idle";
        [SerializeField]
        private string foregroundAnim = "idle";
        
        [SerializeField]
        private float backgroundHeight;
        [SerializeField]
        private RectTransform topBackgroundFill;
        
        [SerializeField]
        private Vector2 bgBottomPosition = new Vector2(0, 88);

        private RectTransform rectTransform;
        private IScreenData screenData;
        private RestoreBundleLoader loader;

        [Inject]
        private void Inject(IScreenData screenData, RestoreBundleLoader loader)
        {
            this.screenData = screenData;
            this.loader = loader;
        }

        private void OnEnable()
        {
            // The RectTransform is cached on the first enable and reused afterwards.
            if (rectTransform == null)
            {
                rectTransform = GetComponent<RectTransform>();
            }

            
            // Example: a screen height of 1920 with backgroundHeight 1500 and a bottom offset of
            // 88 gives 332. A negative result is clamped to 0 below.
            var topBackgroundFillHeight = screenData.ScreenSize.y - backgroundHeight - bgBottomPosition.y;
            var topFillSize = topBackgroundFill.sizeDelta;
            topFillSize.y = Mathf.Max(topBackgroundFillHeight, 0);
            topBackgroundFill.sizeDelta = topFillSize;
            
            // `this` is the key that UnloadPack releases later.
            loader.LoadPackRequest(this, OnPackLoaded);
        }

        private void OnDisable()
        {
            loader.UnloadPack(this);
        }

        private void OnDestroy()
        {
            loader.UnloadPack(this);
        }


        
        private void OnPackLoaded(RestoreSpinePack pack)
        {
            PrepareSkeleton(background, pack.backgroundAsset, backgroundAnim);
            PrepareSkeleton(foreground, pack.foregroundAsset, foregroundAnim);
        }

        private void PrepareSkeleton(SkeletonGraphic graphic, SkeletonDataAsset asset, string anim)
        {
            // A missing asset leaves that graphic unchanged.
            if (asset == null)
            {
                return;
            }

            // The graphic is cleared before its data asset is swapped. Initialize(true) then
            // rebuilds the skeleton from the new data, and SetAllDirty makes the UI redraw it.
            graphic.Clear();

            graphic.skeletonDataAsset = asset;
            graphic.Initialize(true);
            graphic.SetAllDirty();
            // Track 0, looping.
            graphic.AnimationState.SetAnimation(0, anim, true);
        }
    }
}
