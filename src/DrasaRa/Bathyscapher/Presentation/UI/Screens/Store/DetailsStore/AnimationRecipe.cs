/*
 * Plays a recipe-to-detail transition on a set of UI pieces arranged around a recipe icon. The
 * forward path fades out the recipe icon, assembles the pieces while the recipe group fades in,
 * then scatters them as the detail icon appears. The conversely path assembles the pieces and then
 * brings the recipe icon back. PrepareAnimation sets the starting look before StartAnimation, and
 * each path ends by invoking the given callback. Every tween is tracked by id, so disabling or
 * destroying the component cancels every stage.
 */
using TorroLor;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.DetailsStore
{
    public class AnimationRecipe : MonoBehaviour
    {
        [SerializeField] private Image recipeIcon;
        [SerializeField] private Image detailIcon;
        [SerializeField] private float timeOfAppearance = 0.5f;
        [SerializeField] private float timeOfDisappearance = 0.7f;
        [SerializeField] private CanvasGroup recipe;
        /// <summary>
        /// Indexed 0 to 6 below, so it needs at least seven entries: pieces 0, 1, 2 and 6 spin,
        /// while 3, 4 and 5 slide in from offsets.
        /// </summary>
        [SerializeField] private List<RectTransform> images;
        [SerializeField] private Color startColorIcon;

        /// <summary>
        /// Cleared after it fires, so each StartAnimation call yields at most one callback; a
        /// cancelled run never fires it.
        /// </summary>
        Block onAnimationEnd;
        /// <summary>
        /// Unique ids of every tween and delayed call started here; only CancelAnimation empties
        /// the list.
        /// </summary>
        private List<int> idTween = new List<int>();
        private LTSeq sequence;
        /// <summary>
        /// Rest positions captured in Start; the slide-in tweens return pieces 3 to 5 to these
        /// positions.
        /// </summary>
        private List<Vector2> startPositions = new List<Vector2>();

        private void Start()
        {
            for (var i = 0; i < images.Count; i++)
            {
                startPositions.Add(images[i].anchoredPosition);
            }
        }

        private void OnDestroy()
        {
            CancelAnimation();
        }

        private void OnDisable()
        {
            CancelAnimation();
        }

        public void PrepareAnimation(bool conversely = false)
        {
            recipeIcon.color = Color.white;
            detailIcon.color = startColorIcon;
            recipe.alpha = 0;

            // The conversely path ends by fading the recipe icon in, so the icon must start
            // transparent.
            if (conversely)
            {
                Color colorIcon = recipeIcon.color;
                colorIcon.a = 0f;
                recipeIcon.color = colorIcon;
            }
        }

        public void StartAnimation(Block onAnimationEnd, bool conversely = false)
        {
            this.onAnimationEnd = onAnimationEnd;

            if (conversely)
            {
                AnimationСonversely();
                return;
            }

            // The forward path first fades the recipe icon out over 0.2 seconds; the sequence
            // callback then runs the assembly stage.
            sequence = LeanTween.sequence();
            sequence.append(LeanTween.alphaGraphic(recipeIcon, 0f, 0.2f));
            sequence.append(() =>
            {
                AnimationPart2();
            });
        }

        private void AnimationPart2()
        {
            // The sequence has finished by this point, so CancelAnimation no longer resets it.
            sequence = null;
            // Stops quietly if the first piece was destroyed while the sequence ran, since
            // destroyed Unity objects compare equal to null.
            if (images[0] == null)
            {
                return;
            }

            // Pushes pieces 3, 4 and 5 out by 100 units to the right, up and down, so the moves
            // below slide them back to their captured rest positions.
            images[3].anchoredPosition = images[3].anchoredPosition + new Vector2(100, 0);
            images[4].anchoredPosition = images[4].anchoredPosition + new Vector2(0, 100);
            images[5].anchoredPosition = images[5].anchoredPosition + new Vector2(0, -100);

            idTween.Add(LeanTween.alphaCanvas(recipe, 1, timeOfAppearance).uniqueId);
            idTween.Add(LeanTween.rotateAround(images[0], Vector3.forward, 360, timeOfAppearance).setEaseOutBack().uniqueId);
            idTween.Add(LeanTween.rotateAround(images[1], Vector3.forward, 360, timeOfAppearance).setEaseOutBack().uniqueId);
            idTween.Add(LeanTween.rotateAround(images[2], Vector3.forward, -360, timeOfAppearance).setEaseOutBack().uniqueId);
            idTween.Add(LeanTween.moveAnchored(images[3], startPositions[3], timeOfAppearance).setEaseOutBack().uniqueId);
            idTween.Add(LeanTween.moveAnchored(images[4], startPositions[4], timeOfAppearance).setEaseOutBack().uniqueId);
            idTween.Add(LeanTween.moveAnchored(images[5], startPositions[5], timeOfAppearance).setEaseOutBack().uniqueId);
            idTween.Add(LeanTween.rotateAround(images[6], Vector3.forward, -360, timeOfAppearance).setEaseOutBack().uniqueId);

            // Waits for the assembly plus 0.2 seconds; with the default timeOfAppearance of 0.5,
            // the scatter starts 0.7 seconds after the assembly begins.
            idTween.Add(LeanTween.delayedCall(gameObject, timeOfAppearance + 0.2f, () => 
            {
                AnimationPart3();
            }).uniqueId);
        }

        private void AnimationPart3()
        {
            idTween.Add(LeanTween.alphaCanvas(recipe, 0, timeOfDisappearance).uniqueId);
            idTween.Add(LeanTween.rotateAround(images[0], Vector3.forward, -360, timeOfDisappearance).uniqueId);
            idTween.Add(LeanTween.rotateAround(images[1], Vector3.forward, -360, timeOfDisappearance).uniqueId);
            idTween.Add(LeanTween.rotateAround(images[2], Vector3.forward, 360, timeOfDisappearance).uniqueId);

            // Targets come from the current positions, which after the assembly are the rest
            // positions, so each piece ends 100 units out from rest.
            idTween.Add(LeanTween.moveAnchored(images[3], images[3].anchoredPosition + new Vector2(100, 0), timeOfDisappearance).uniqueId);
            idTween.Add(LeanTween.moveAnchored(images[4], images[4].anchoredPosition + new Vector2(0, 100), timeOfDisappearance).uniqueId);
            idTween.Add(LeanTween.moveAnchored(images[5], images[5].anchoredPosition + new Vector2(0, -100), timeOfDisappearance).uniqueId);

            idTween.Add(LeanTween.rotateAround(images[6], Vector3.forward, 360, timeOfDisappearance).uniqueId);

            // Cross-fade: the recipe icon becomes fully transparent while the detail icon, which
            // started at startColorIcon, reaches full alpha.
            idTween.Add(LeanTween.alphaGraphic(recipeIcon, 0, timeOfDisappearance).uniqueId);
            idTween.Add(LeanTween.alphaGraphic(detailIcon, 1, timeOfDisappearance).uniqueId);

            // Fires as the scatter tweens end; with default values the whole forward run lasts 0.2
            // + 0.7 + 0.7 = 1.6 seconds.
            idTween.Add(LeanTween.delayedCall(gameObject, timeOfDisappearance, () =>
            {
                if (onAnimationEnd != null)
                    onAnimationEnd.SafeInvoke();
                onAnimationEnd = null;
            }).uniqueId);

        }

        /// <summary>
        /// Same assembly as the forward path, but timed with timeOfDisappearance and without the
        /// opening icon fade.
        /// </summary>
        private void AnimationСonversely()
        {
            images[3].anchoredPosition = images[3].anchoredPosition + new Vector2(100, 0);
            images[4].anchoredPosition = images[4].anchoredPosition + new Vector2(0, 100);
            images[5].anchoredPosition = images[5].anchoredPosition + new Vector2(0, -100);

            idTween.Add(LeanTween.alphaCanvas(recipe, 1, timeOfDisappearance).uniqueId);
            idTween.Add(LeanTween.rotateAround(images[0], Vector3.forward, 360, timeOfDisappearance).setEaseOutBack().uniqueId);
            idTween.Add(LeanTween.rotateAround(images[1], Vector3.forward, 360, timeOfDisappearance).setEaseOutBack().uniqueId);
            idTween.Add(LeanTween.rotateAround(images[2], Vector3.forward, -360, timeOfDisappearance).setEaseOutBack().uniqueId);
            idTween.Add(LeanTween.moveAnchored(images[3], startPositions[3], timeOfDisappearance).setEaseOutBack().uniqueId);
            idTween.Add(LeanTween.moveAnchored(images[4], startPositions[4], timeOfDisappearance).setEaseOutBack().uniqueId);
            idTween.Add(LeanTween.moveAnchored(images[5], startPositions[5], timeOfDisappearance).setEaseOutBack().uniqueId);
            idTween.Add(LeanTween.rotateAround(images[6], Vector3.forward, -360, timeOfDisappearance).setEaseOutBack().uniqueId);

            idTween.Add(LeanTween.delayedCall(gameObject, timeOfDisappearance + 0.2f, () =>
            {
                AnimationСonverselyPart2();
            }).uniqueId);
        }

        private void AnimationСonverselyPart2()
        {
            // The recipe group fades out while the recipe icon, made transparent by
            // PrepareAnimation, fades back in. With default values the callback comes 0.7 + 0.2 +
            // 0.2 = 1.1 seconds after StartAnimation.
            idTween.Add(LeanTween.alphaCanvas(recipe, 0, 0.2f).uniqueId);
            idTween.Add(LeanTween.alphaGraphic(recipeIcon, 1f, 0.2f).uniqueId);
            idTween.Add(LeanTween.delayedCall(gameObject, 0.2f, () =>
            {
                if (onAnimationEnd != null)
                    onAnimationEnd.SafeInvoke();
                onAnimationEnd = null;
            }).uniqueId);
        }

        private void CancelAnimation()
        {
            // Cancelling by game object stops the delayed calls bound to it; the id loop stops the
            // tweens on the images, icons and canvas group.
            LeanTween.cancel(gameObject);
            foreach (var item in idTween)
            {
                LeanTween.cancel(item);
            }
            idTween.Clear();

            // The sequence is non-null only before the assembly stage starts; here it is reset and
            // dropped.
            if (sequence != null)
            {
                sequence.reset();
                sequence = null;
            }
        }

    }
}
