/*
 * Drives a store info panel that slides vertically. It is fully shown at anchored y 0, hidden one
 * panel height below, or parked as a background at a computed height while a detail store is open.
 * Start wires the preview button, the store buttons, the scheme drag trigger, the scheme's detail
 * selection and the window controller's offset into private handlers, all held in one
 * CompositeDisposable that OnDestroy releases. A drag moves the panel with the pointer, and on
 * release it snaps to shown or hidden by the hideValue fraction. status, detailType and the
 * serialized offsets together decide where the background position lies.
 */
using System;
using System.Linq;
using DrasaRa.Bathyscapher.Audio;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.BathyscapheStore;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.Info
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(BathyscapheInfoStoreWindowController))]
    public class BathyscapheInfoPanel : MonoBehaviour
    {
        /// <summary>
        /// Assigned from outside. Hide, HidePanel, PreviewClicked and OnDetailSelected all call
        /// into it, so it must be set before any of them run.
        /// </summary>
        [NonSerialized] public StoreScreen screen;
        [SerializeField] private BathyscapheInfoPreview preview;
        [SerializeField] private Button previewButton;
        [SerializeField] private Button[] bathyscapheStoreButtons;
        [SerializeField] private ObservableEventTrigger schemeTrigger;
        [SerializeField] private SchemeController schemeController;
        [SerializeField] private RectTransform fullUpgradeMessage;
        [SerializeField] private BathyscapheStorePanel bathyscapheStorePanel;
        [SerializeField] private RectTransform backgroundZone;
        /// <summary>
        /// Per-detail vertical extras added to the background position. Their shared
        /// additionalOffset is written from the window controller's OnOffsetChanged.
        /// </summary>
        [SerializeField] private DetailTypeOffsets offsets;
        [SerializeField] private SchemeAnimationController schemeAnimationController;

        /// <summary>
        /// Duration in seconds of each slide tween.
        /// </summary>
        [SerializeField] private float transitionTime = 0.15f;
        /// <summary>
        /// Fraction of the panel height the panel must be dragged down before release hides it.
        /// With height 800 and 0.3, that is 240 units.
        /// </summary>
        [SerializeField] [Range(0f, 1f)] private float hideValue = 0.3f;

        [Inject]
        private void Inject(SoundManager soundManager)
        {
            this.soundManager = soundManager;
        }


        /// <summary>
        /// Owns every subscription made in Start.
        /// </summary>
        private CompositeDisposable subscription = new CompositeDisposable();

        private PanelStatus status;
        private DetailType detailType;

        private RectTransform rectTransform;
        private Canvas canvas;
        
        private SoundManager soundManager;
        
        /// <summary>
        /// Set true in Start and ShowPanel, and false in Hide and HidePanel.
        /// </summary>
        public bool IsShow { get; private set; }
        
        private void Awake()
        {
            // Cached in Awake because Start, the drag handlers and the tweens all move this
            // transform.
            this.rectTransform = GetComponent<RectTransform>();
        }
        
        private void Start()
        {
            // The root Canvas's scaleFactor converts screen-pixel drag distances into canvas units
            // in OnSchemeDrag.
            this.canvas = this.rectTransform.root.GetComponent<Canvas>();

            this.previewButton
                .OnClickAsObservable()
                .Subscribe(this.PreviewClicked)
                .AddTo(this.subscription);

            // A click on any of the store buttons hides the panel, and Merge joins their clicks
            // into one stream.
            this.bathyscapheStoreButtons
                .Select(x => x.OnClickAsObservable())
                .Merge()
                .Subscribe(this.OnHideButtonClicked)
                .AddTo(this.subscription);

            this.schemeTrigger
                .OnDragAsObservable()
                .Subscribe(this.OnSchemeDrag)
                .AddTo(this.subscription);

            this.schemeTrigger
                .OnEndDragAsObservable()
                .Subscribe(this.OnSchemeEndDrag)
                .AddTo(this.subscription);

            this.schemeController
                .OnDetailSelected
                .Subscribe(this.OnDetailSelected)
                .AddTo(this.subscription);

            // This local offsets shadows the field: it is the required sibling component, and the
            // offset it reports is written into the offsets field.
            var offsets = GetComponent<BathyscapheInfoStoreWindowController>();
            offsets.OnOffsetChanged
                .Subscribe(this.OnStoreOffsetChanged)
                .AddTo(this.subscription);
            
            this.IsShow = true;
        }

        private void OnDestroy()
        {
            RxUtils.SafeUnsubscribe(ref this.subscription);    
            
            // Cancels any slide tween still in flight so its completion callback does not run on a
            // destroyed object.
            LeanTween.cancel(gameObject);
        }

        public void Show()
        {
            // The object is activated before ShowPanel so the tween and the scheme animation run
            // even after HidePanel has deactivated it.
            this.gameObject.SetActive(true);
            this.ShowPanel();
        }

        /// <summary>
        /// Immediate counterpart of HidePanel: it shifts the panel down by its height in one step
        /// with no tween and leaves the object active. It passes false to OnSchemeHided where
        /// HidePanel passes true.
        /// </summary>
        public void Hide()
        {
            this.IsShow = false;
            this.status = PanelStatus.Default;
            this.schemeController.SetDetailType(DetailType.None);

            // The shift is relative: from y 0 the panel lands at -height, and from a background
            // position it lands one height below that.
            this.rectTransform.anchoredPosition += new Vector2(0, -this.rectTransform.rect.height);

            this.screen.OnSchemeHided(false);
        }


        /// <summary>
        /// Parks the panel behind the given detail's store by tweening to the height from
        /// CalculateBackgroundYPosition. detailType is stored first because that calculation reads
        /// it.
        /// </summary>
        public void ShowAsBackground(DetailType detailType)
        {
            this.status = PanelStatus.Background;
            this.detailType = detailType;
            this.schemeController.SetDetailType(detailType);
            
            var bottomPosition = this.CalculateBackgroundYPosition();
            LeanTween.moveAnchored(this.rectTransform, new Vector2(0, bottomPosition), this.transitionTime)
                .setEaseOutQuad();
        }

        public void OnDetailFullyUpgraded(DetailType type, bool upgraded)
        {
            this.schemeController.SetDetailFullUpgraded(type, upgraded);
        }

        public void OnBathyscapheFullyUpgraded(bool upgraded)
        {
            this.fullUpgradeMessage.gameObject.SetActive(upgraded);
        }
        
        /// <summary>
        /// Keeps a backgrounded panel following the detail store as it moves, and is ignored in any
        /// other state. The y is recomputed from the base each time rather than accumulated, so
        /// repeated calls with the same offset give the same position.
        /// </summary>
        public void OnDetailsStoreMoved(float offset)
        {
            if (this.status != PanelStatus.Background)
                return;
            
            var pos = rectTransform.anchoredPosition;
            pos.y = this.CalculateBackgroundYPosition() + offset;
            rectTransform.anchoredPosition = pos;
        }

        private void PreviewClicked(Unit unit)
        {
            this.soundManager.Play(TypesOfSound.Tap);
            this.screen.ShowBathyscapheFromScheme(true);
            // The preview's ShowBathyscaphe reads screen.Statistic, so the reference is handed
            // over before that call.
            this.preview.screen = this.screen;
            this.preview.ShowBathyscaphe();
        }

        private void OnHideButtonClicked(Unit unit)
        {
            this.soundManager.Play(TypesOfSound.Tap);
            this.HidePanel();
        }
        
        /// <summary>
        /// Clears the selected detail and tweens the panel to one height below zero.
        /// </summary>
        private void HidePanel()
        {
            this.IsShow = false;
            this.status = PanelStatus.Default;
            this.schemeController.SetDetailType(DetailType.None);
            // The object is deactivated only when the tween completes. A Show during the tween
            // cancels it, so the pending completion does not run.
            LeanTween.moveAnchored(rectTransform, new Vector2(0, -rectTransform.rect.height), transitionTime)
                .setEaseOutQuad()
                .setOnComplete(() => { this.gameObject.SetActive(false); });
   
            this.screen.OnSchemeHided(true);
        }
        
        private void OnDetailSelected(DetailType detailType)
        {
            // Selecting a detail stops the flashing scheme animation, and ShowPanel starts it
            // again.
            this.schemeAnimationController.StopAnimation();
            this.screen.ShowStoreForDetail(detailType);
        }

        private void OnStoreOffsetChanged(float offset)
        {
            // Writing to a member of the struct works here because offsets is a field of this
            // class, not a local copy.
            this.offsets.additionalOffset = offset;
        }
        
        private void ShowPanel()
        {
            this.IsShow = true;
            this.status = PanelStatus.Default;
            this.schemeController.SetDetailType(DetailType.None);
            // Also stops a background or drag-release tween so that only this tween drives the
            // position.
            LeanTween.cancel(gameObject);
            LeanTween.moveAnchored(rectTransform, new Vector2(0, 0), transitionTime)
                .setEaseOutQuad();

            this.schemeAnimationController.StartAnimation();
            
            this.bathyscapheStorePanel.HideArrows();
        }

        /// <summary>
        /// Maps the vertical distance from the press point to the current pointer into a downward
        /// panel offset. For example, pressed at y 900, now at 500, with scale factor 2:
        /// (900-500)/2 = 200, clamped to [0, height], so the panel is set to y -200. Dragging
        /// upward gives a negative offset, which is clamped to 0.
        /// </summary>
        private void OnSchemeDrag(PointerEventData eventData)
        {
            var start = eventData.pressPosition;
            var end = eventData.position;

            var offset = start.y - end.y;
            var maxOffset = this.rectTransform.rect.height;

            offset /= this.canvas.scaleFactor;
            
            if (offset < 0)
                offset = 0;
            else if (offset > maxOffset)
                offset = maxOffset;

            this.rectTransform.anchoredPosition = new Vector2(0, -offset);
        }

        private void OnSchemeEndDrag(PointerEventData eventData)
        {
            // Abs is taken because a dragged position lies at or below zero.
            var offset = Mathf.Abs(this.rectTransform.anchoredPosition.y);
            var hideOffset = this.rectTransform.rect.height * hideValue;
            if (offset < hideOffset)
            {
                this.ShowPanel();
            }
            else
            {
                this.HidePanel();
            }
        }

        /// <summary>
        /// Panel height minus zone height minus the zone's bottom edge (anchorMin.y times panel
        /// height plus offsetMin.y). For example, 1000 - 300 - (0.1*1000 + 20) = 580; then the
        /// detail offset is added, and so is the full-upgrade message height if that message is
        /// active.
        /// </summary>
        private float CalculateBackgroundYPosition()
        {
            var value = this.rectTransform.rect.height - this.backgroundZone.rect.height -
                        (this.rectTransform.rect.height * this.backgroundZone.anchorMin.y +
                         this.backgroundZone.offsetMin.y);

            value += this.offsets.GetOffset(this.detailType);

            // OnBathyscapheFullyUpgraded toggles this message, so it changes every later
            // background position.
            if (this.fullUpgradeMessage.gameObject.activeSelf) 
                value += this.fullUpgradeMessage.sizeDelta.y;
            
            return value;
        }
        
        
        private enum PanelStatus
        {
            Default,
            Background
        }

        
        /// <summary>
        /// Serialized per-detail offsets. Each property returns its base plus the shared runtime
        /// additionalOffset, and FormerlySerializedAs keeps values saved under the older field
        /// names.
        /// </summary>
        [Serializable]
        private struct DetailTypeOffsets
        {
            [SerializeField, FormerlySerializedAs("booster")]
            private float boosterBase;
            [SerializeField, FormerlySerializedAs("hold")]
            private float holdBase;
            [SerializeField, FormerlySerializedAs("engine")]
            private float engineBase;
            [SerializeField, FormerlySerializedAs("harvester")]
            private float harvesterBase;
            [NonSerialized]
            public float additionalOffset;
            
            
            public float Booster
            {
                get { return this.boosterBase + this.additionalOffset; }
            }

            public float Hold
            {
                get { return this.holdBase + this.additionalOffset; }
            }

            public float Engine
            {
                get { return this.engineBase + this.additionalOffset; }
            }

            public float Harvester
            {
                get { return this.harvesterBase + this.additionalOffset; }
            }

            /// <summary>
            /// Any type other than the four listed, such as None, gets 0, without additionalOffset.
            /// </summary>
            public float GetOffset(DetailType type)
            {
                switch (type)
                {
                    case DetailType.Booster:
                        return this.Booster;
                    case DetailType.Hold:
                        return this.Hold;
                    case DetailType.Engine:
                        return this.Engine;
                    case DetailType.Harvester:
                        return this.Harvester;
                }

                return 0;
            }
        }
    }
}
