using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.DetailsStore
{
    /// <summary>
    /// Crafting stage, shown between craft and crafted: a gear turns for craftingTime, then the
    /// item moves on to the crafted stage.
    /// </summary>
    public class CraftingDetailController : BaseDetailController
    {
        [SerializeField] private RectTransform gear;
        [SerializeField] private float craftingTime = 1f;

        private bool crafting;

        public override void UpdateViews()
        {
            base.UpdateViews();
            if (Detail == null || crafting)
                return;

            crafting = true;
            LeanTween.rotateAround(gear, Vector3.forward, -360f, craftingTime);
            LeanTween.delayedCall(gameObject, craftingTime, () =>
            {
                crafting = false;
                RequestUpdate();
            });
        }
    }
}
