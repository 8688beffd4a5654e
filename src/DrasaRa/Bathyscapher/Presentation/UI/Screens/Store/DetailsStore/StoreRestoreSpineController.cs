/*
 * Loads a pair of Spine skeletons for the store's restore view and fades them in over two cap
 * images. Start asks RestoreBundleLoader for a pack, using this component as the key. When the
 * pack arrives, the component waits for the end of the frame, assigns each skeleton asset and
 * loops its animation on track 0, and then fades over appearTime. OnDestroy releases the pack
 * under the same key only once and stops the fade.
 */
using System.Collections;
using DrasaRa.Bathyscapher.Presentation.Game;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.DetailsStore
{
    public class StoreRestoreSpineController : MonoBehaviour
    {
        [SerializeField] private SkeletonGraphic background;
        [SerializeField] private SkeletonGraphic foreground;
        [SerializeField] private Image backgroundCapImage;
        [SerializeField] private Image foregroundCapImage;
        [SerializeField] private float appearTime = 0.2f;
        [SerializeField] private string backgroundAnim;
        [SerializeField] private string foregroundAnim;

        private RestoreBundleLoader loader;
        private bool destroyed;

        [Inject]
        private void Inject(RestoreBundleLoader loader)
        {
            this.loader = loader;
        }

        private void Start()
        {
            loader.LoadPackRequest(this, OnPackLoaded);
        }

        private void OnDestroy()
        {
            // The flag stops a second unload, and OnPackLoaded checks it so that a pack arriving
            // after destruction is ignored.
            if (destroyed)
                return;

            destroyed = true;

            loader.UnloadPack(this);

            StopAllCoroutines();
        }

        private void OnPackLoaded(RestoreSpinePack pack)
        {
            // Unity can't start coroutines on an inactive object, so a pack that arrives while
            // hidden is skipped.
            if (destroyed || !gameObject.activeInHierarchy)
                return;
            
            StartCoroutine(ReadPack(pack));
        }

        private IEnumerator ReadPack(RestoreSpinePack pack)
        {
            yield return new WaitForEndOfFrame();
            
            PrepareSkeleton(background, pack.backgroundAsset, backgroundAnim);
            PrepareSkeleton(foreground, pack.foregroundAsset, foregroundAnim);
            
            yield return ShowSpine();
        }

        private void PrepareSkeleton(SkeletonGraphic graphic, SkeletonDataAsset asset, string anim)
        {
            // A missing asset leaves that graphic as it was, and its animation isn't set.
            if (asset == null)
            {
                return;
            }

            graphic.Clear();
            graphic.skeletonDataAsset = asset;
            // Passing true rebuilds the skeleton from the newly assigned data, so the old data is
            // fully replaced before the animation is set.
            graphic.Initialize(true);
            graphic.SetAllDirty();
            
            graphic.AnimationState.SetAnimation(0, anim, true);
        }

        private IEnumerator ShowSpine()
        {
            float t = 0;
            
            // For example, with appearTime 0.2 and 0.05 s frames, the spines reach 0.25 alpha and
            // the caps 0.75 after one frame. Lerp clamps the ratio, so the last pass, once t
            // passes appearTime, ends at alpha 1 for the spines and 0 for the caps.
            while (t <= appearTime)
            {
                t += Time.deltaTime;

                float spineAlpha = Mathf.Lerp(0, 1, t / appearTime);
                float imageAlpha = 1f - spineAlpha;

                // Both caps take the background cap's RGB, and both spines take the background
                // spine's RGB; only alpha is animated.
                Color color = backgroundCapImage.color;
                
                color.a = imageAlpha;

                backgroundCapImage.color = color;
                foregroundCapImage.color = color;

                color = background.color;
                
                color.a = spineAlpha;
                
                background.color = color;
                foreground.color = color;
                
                yield return null;
            }
        }
    }
}
