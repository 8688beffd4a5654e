using System;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using I2.Loc;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.DetailsStore
{
    /// <summary>
    /// One stage view of a parts list item (licence, craft, crafting, crafted, old). It shows the
    /// part and asks the item for an update once its stage action has gone through.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public abstract class BaseDetailController : MonoBehaviour
    {
        [SerializeField] private Image icon;
        [SerializeField] private Text levelText;
        [SerializeField] private Localize nameLoc;

        private Detail detail;
        private CanvasGroup canvasGroup;
        private RectTransform rectTransform;
        private readonly Subject<BaseDetailController> onRequestUpdate = new Subject<BaseDetailController>();

        /// <summary>
        /// The parts list shows the parts of the installed vessel.
        /// </summary>
        protected BathyscapheModule Module { get; private set; }

        /// <summary>
        /// Null hides nothing and clears nothing; it only stops the views from updating.
        /// </summary>
        public Detail Detail
        {
            get { return detail; }
            set
            {
                detail = value;
                UpdateViews();
            }
        }

        public DetailsListController DetailsListController { protected get; set; }

        public CanvasGroup CanvasGroup => canvasGroup ?? (canvasGroup = GetComponent<CanvasGroup>());
        public RectTransform RectTransform => rectTransform ?? (rectTransform = GetComponent<RectTransform>());
        public IObservable<BaseDetailController> OnRequestUpdate => onRequestUpdate;

        [Inject]
        private void InjectBase(IGamingManager gaming)
        {
            Module = gaming.State.BathyscapheModule;
        }

        protected virtual void OnDestroy()
        {
            LeanTween.cancel(gameObject);
            onRequestUpdate.OnCompleted();
        }

        public virtual void UpdateViews()
        {
            if (detail == null)
                return;

            nameLoc.SetTerm(detail.baseData.name);
            levelText.text = detail.Level.ToString();
            if (DetailsListController != null)
                icon.sprite = DetailsListController.GetSpritePrewievDetail(detail);
        }

        protected void RequestUpdate()
        {
            onRequestUpdate.OnNext(this);
        }

        /// <summary>
        /// Scrolls the list so that the bottom of this item shows; the list does it only right
        /// after an item changed its stage.
        /// </summary>
        protected void ScrollToItem()
        {
            var item = transform.parent as RectTransform;
            if (item == null || DetailsListController == null)
                return;

            DetailsListController.OnScrollToItem(-item.anchoredPosition.y + item.rect.height * item.pivot.y);
        }
    }
}
