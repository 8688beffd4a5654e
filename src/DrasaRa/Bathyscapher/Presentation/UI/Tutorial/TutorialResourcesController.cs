/*
 * Tutorial panel that lists the resources the tutorial needs and slides away once they are
 * collected. Awake keeps it active only on the first afloat run before collection. Start then
 * fills the resource items and a localized description, parks the panel offset by its height, and
 * subscribes to the collection event. Show slides it into view. Hide cancels any running tween,
 * slides it back out and deactivates it.
 */
using System.Collections.Generic;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using DrasaRa.Bathyscapher.ViewModel;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Tutorial
{
    public class TutorialResourcesController : MonoBehaviour
    {
        #region Inspector

        [SerializeField]
        private List<TutorialResourceItem> resourcesItems;
        [SerializeField]
        private Text description;
        [SerializeField]
        private string descriptionKey;

        #endregion

        private TutorialManager tutorialManager;
        private ResourceIconContainer resourceIconContainer;

        private RectTransform rectTransform;
        private RectTransform RectTransform
        {
            get { return rectTransform ?? (rectTransform = GetComponent<RectTransform>()); }
        }

        [Inject]
        private void Inject(TutorialManager tutorialManager,
                            ResourceIconContainer resourceIconContainer)
        {
            this.tutorialManager = tutorialManager;
            this.resourceIconContainer = resourceIconContainer;
        }

        private void Awake()
        {
            // Deactivating here means Start does not run until something reactivates the object.
            gameObject.SetActive(!tutorialManager.State.ResourcesCollected && tutorialManager.State.FirstAfloat);
        }

        private void OnDestroy()
        {
            LeanTween.cancel(gameObject);
        }

        private void Start()
        {
            if (!tutorialManager.State.FirstAfloat)
            {
                return;
            }

            var neededResources = tutorialManager.ResourceCheker.NeededResources;
            // Needed resources beyond the number of inspector items are not shown.
            for (int i = 0; i < neededResources.Count; i++)
            {
                if (i >= resourcesItems.Count)
                {
                    break;
                }

                resourcesItems[i].SetResource(neededResources[i], resourceIconContainer);
            }

            var strRes1 = LocalizationUtils.Instance.GetString(descriptionKey);
            // The format reads resources 0 and 1 directly, so at least two needed resources are
            // expected, as amount then caption for each.
            var str = string.Format(strRes1, neededResources[0].amount.value.Value,
                                    LocalizationUtils.Instance.GetString(neededResources[0].Resource.CaptionKey),
                                    neededResources[1].amount.value.Value,
                                    LocalizationUtils.Instance.GetString(neededResources[1].Resource.CaptionKey));
            description.text = str.ToUpperInvariant();

            // Offsetting the panel by its own height gives the resting position that Show animates
            // from and Hide returns to.
            RectTransform.anchoredPosition = new Vector2(RectTransform.anchoredPosition.x, RectTransform.rect.height);

            if (!tutorialManager.State.ResourcesCollected)
            {
                tutorialManager.State.OnResourcesCollected.Subscribe(_ => Hide()).AddTo(this);
            }
        }

        public void Show()
        {
            LeanTween.moveAnchoredY(RectTransform, 0f, 0.3f)
                     .setEaseOutBack();
        }

        private void Hide()
        {
            // Stops a running Show tween so the two moves don't fight over the position.
            LeanTween.cancel(gameObject);
            LeanTween.moveAnchoredY(RectTransform, RectTransform.rect.height, 0.2f)
                     .setOnComplete(_ => { gameObject.SetActive(false); });
        }
    }
}
