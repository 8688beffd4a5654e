/*
 * Runs the bathyscaphe store carousel. An infinite horizontal scroller is fed by an adapter, and a
 * paginator supplies page indexes that are offsets from the player's current bathyscaphe. Awake
 * builds the adapter and wires its events, and Start measures the scroller, positions it on the
 * current bathyscaphe and selects page 0. Each page selection marks the matching item as centred,
 * publishes it through OnNewCenterItem and refreshes the arrow buttons. Installing an item moves a
 * published state forward from Showing to Closing to Installed through ItemInstalled,
 * InstallingClosing and InstallFinished.
 */
using System;
using DrasaRa.Bathyscapher.Audio;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.Info;
using DrasaRa.Bathyscapher.ViewModel.UI.Screens.Store;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Additional;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.BathyscapheStore
{
    [RequireComponent(typeof(RectTransform))]
    public class BathyscapheStorePanel : MonoBehaviour
    {
        [SerializeField]
        private BathyscapheInfoPanel infoPanel;

        [SerializeField]
        private Transform bathyscaphePos;

        [SerializeField]
        private BathyscaphePreviewer previewer;

        [SerializeField]
        private BathyscapheInfoStoreWindowController infoWindowController;

        [SerializeField]
        private RectTransform scrollView;

        [SerializeField]
        private GameObject backParent;

        [SerializeField]
        private ScrollPaginator scrollPaginator;

        [SerializeField]
        private Image leftArrow;

        [SerializeField]
        private Image rightArrow;

        [SerializeField]
        private Button leftButton;

        [SerializeField]
        private Button rightButton;

        [SerializeField]
        private Transform arrows;

        /// <summary>
        /// Emits each item the adapter reports as installed; the install state is already Showing
        /// when it fires.
        /// </summary>
        private Subject<BathyscapheStoreItem> onBathyscapheReadyToInstall = new Subject<BathyscapheStoreItem>();

        /// <summary>
        /// The item in the middle of the carousel, null until a page selection finds a matching
        /// child; the arrows and the position provider both read it.
        /// </summary>
        private ReactiveProperty<BathyscapheStoreItem> centerItem = new ReactiveProperty<BathyscapheStoreItem>();

        private ReactiveProperty<ItemInstallState> installState = new ReactiveProperty<ItemInstallState>();

        private Zenject.DiContainer container;

        private BathyscapheModule module;

        private SoundManager soundManager;

        private RectTransform rectTransform;

        private HorizontalInfiniteController infiniteController;

        private BathyscapheStoreInfiniteAdapter adapter;

        /// <summary>
        /// The last offset reported by the info window controller; the position provider subtracts
        /// half of it from the anchor's Y.
        /// </summary>
        private float bathyscapheOffset;

        [SerializeField]
        private float transitionTime = 0.2f;

        [SerializeField]
        private float arrowsSpeed = 10f;

        [SerializeField]
        private float arrowsOffset = 10f;

        /// <summary>
        /// The first OnSchemeHided call only clears this flag; every later call advances one page.
        /// </summary>
        private bool firstHided = true;

        /// <summary>
        /// Index in AllBathyscaphes that page 0 maps to; it is reset to the current bathyscaphe
        /// when returning to it.
        /// </summary>
        private int startItemIndex;

        private int currentPageIndex;

        /// <summary>
        /// Set by EnableOnlyBathyscaphesMode; while set, the position provider reports no position
        /// for the centre item.
        /// </summary>
        private bool onlyBathyscaphes;

        /// <summary>
        /// Holds the subscriptions released in OnDestroy; the others are bound to this GameObject's
        /// lifetime through AddTo(this).
        /// </summary>
        private CompositeDisposable subscription = new CompositeDisposable();

        public BathyscapheStoreItem CenterItem
        {
            get
            {
                return centerItem.Value;
            }
        }

        public System.IObservable<BathyscapheStoreItem> OnBathyscapheReadyToInstall
        {
            get
            {
                return onBathyscapheReadyToInstall;
            }
        }

        public System.IObservable<ItemInstallState> OnInstallStateChanged
        {
            get
            {
                return installState;
            }
        }

        public System.IObservable<BathyscapheStoreItem> OnNewCenterItem
        {
            get
            {
                return centerItem;
            }
        }

        [Zenject.Inject]
        private void Inject(Zenject.DiContainer container, IGamingManager gaming, SoundManager soundManager)
        {
            this.soundManager = soundManager;
            this.container = container;
            // Awake and Start use the container and module captured here to build the adapter and
            // pick the starting index.
            module = gaming.State.BathyscapheModule;
        }

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            infiniteController = GetComponentInChildren<HorizontalInfiniteController>();
            // The adapter receives a provider that wraps this panel, so items query the panel's
            // live state rather than a snapshot.
            adapter = new BathyscapheStoreInfiniteAdapter(container, module, new BathyscaphePositionProvider(this), scrollView, backParent);
            adapter.OnItemInstalled.Subscribe(ItemInstalled).AddTo(subscription);
            adapter.OnPreviewRequested.Subscribe(PreviewBathyscaphe).AddTo(subscription);
            module.OnBathyscapheStateChanged.Subscribe(delegate (Bathyscaphe _)
            {
                UpdateArrow();
            }).AddTo(subscription);
            module.OnBathyscapheUnlocked.Subscribe(delegate (Bathyscaphe _)
            {
                UpdateArrow();
            }).AddTo(this);
            (from _ in this.leftButton.OnClickAsObservable()
                select currentPageIndex - 1).Subscribe(delegate (int index)
                {
                    // The target is computed at click time, so on page 2 the left button requests
                    // page 1 and the right button page 3.
                    OnClickArrowsButton(index);
                }).AddTo(this);
            (from _ in this.rightButton.OnClickAsObservable()
                select currentPageIndex + 1).Subscribe(delegate (int index)
                {
                    OnClickArrowsButton(index);
                }).AddTo(this);
        }

        private void Start()
        {
            RectTransform controllerRect = infiniteController.GetComponent<RectTransform>();
            float centerX = controllerRect.position.x;
            // The centre is the world X of the scroller's pivot.
            adapter.centerPosition = centerX;
            Vector3[] corners = new Vector3[4];
            controllerRect.GetWorldCorners(corners);
            float rightEdge = corners[2].x;
            // corners[2] is the top-right corner, so the offset is 1.5 times the half-width; with
            // a centre at 400 and a right edge at 600 it is 300.
            float offset = (rightEdge - centerX) * 1.5f;
            adapter.offset = offset;
            infiniteController.Adapter = adapter;
            // The scroller opens on the current bathyscaphe, and startItemIndex gets the same
            // index so page 0 means that bathyscaphe.
            infiniteController.Initiate(module.AllBathyscaphes.IndexOf(module.Bathyscaphe));
            infoWindowController.OnOffsetChanged.Subscribe(OnOffsetChanged).AddTo(subscription);
            startItemIndex = module.AllBathyscaphes.IndexOf(module.Bathyscaphe);
            scrollPaginator.OnPageSelected.AsObservable().Subscribe(OnPageSelected)
                .AddTo(subscription);
            // Page 0 is selected directly so the centre item and arrows are set without waiting
            // for a paginator event.
            OnPageSelected(0);
        }

        private void Update()
        {
            if (centerItem.Value == null)
            {
                return;
            }
            Vector3 position = arrows.position;
            // Only Y follows the centre item's name position plus arrowsOffset; X and Z stay as
            // they are.
            Vector3 end = new Vector3(arrows.position.x, centerItem.Value.PositionName.y + arrowsOffset, arrows.position.z);
            // The step depends on frame time: at speed 10 and 0.016 s per frame the arrows close
            // 16% of the remaining gap.
            arrows.position = Vector3.Lerp(position, end, arrowsSpeed * Time.deltaTime);
        }

        private void OnDestroy()
        {
            if (adapter != null)
            {
                adapter.Dispose();
            }
            RxUtils.SafeUnsubscribe(ref subscription);
            // Cancels the tweens on every object this panel animates, so none keeps running or
            // fires a completion callback after destruction.
            LeanTween.cancel(backParent);
            LeanTween.cancel(base.gameObject);
            LeanTween.cancel(leftArrow.gameObject);
            LeanTween.cancel(rightArrow.gameObject);
        }

        public void Show()
        {
            // Cancelling first stops a pending Hide from deactivating the panel after it has been
            // shown again.
            LeanTween.cancel(base.gameObject);
            base.gameObject.SetActive(value: true);
            LeanTween.moveAnchored(rectTransform, Vector2.zero, transitionTime).setEaseOutCubic();
        }

        public void Hide()
        {
            LeanTween.cancel(base.gameObject);
            // The panel slides up by its own height and is deactivated only when the slide ends.
            LeanTween.moveAnchored(rectTransform, new Vector2(0f, rectTransform.rect.height), transitionTime).setEaseInQuad().setOnComplete(delegate
            {
                base.gameObject.SetActive(value: false);
            });
        }

        public void InstallingClosing()
        {
            // Only a Showing state moves to Closing; any other state ignores the call.
            if (installState.Value == ItemInstallState.Showing)
            {
                installState.Value = ItemInstallState.Closing;
            }
        }

        public void MoveToMainBathyscaphe()
        {
            HideArrows();
            // Fades the panel and backdrop out over 0.2 s. Part 2 runs after 0.3 s and jumps while
            // the panel is invisible, then part 3 fades both back in after another 0.1 s. Both
            // objects need a CanvasGroup.
            LeanTween.alphaCanvas(GetComponent<CanvasGroup>(), 0f, 0.2f);
            LeanTween.alphaCanvas(backParent.GetComponent<CanvasGroup>(), 0f, 0.2f);
            LeanTween.delayedCall(base.gameObject, 0.3f, new Action(MoveToMainBathuscaphePart2));
        }

        public void MoveToMainBathuscaphePart2()
        {
            startItemIndex = module.AllBathyscaphes.IndexOf(module.Bathyscaphe);
            // The jump is not animated, and the paginator reset makes page indexes count again
            // from the new startItemIndex.
            infiniteController.ToIndex(module.AllBathyscaphes.IndexOf(module.Bathyscaphe), animated: false);
            scrollPaginator.ResetSelectedPageIndex();
            LeanTween.delayedCall(base.gameObject, 0.1f, new Action(MoveToMainBathuscaphePart3));
        }

        public void MoveToMainBathuscaphePart3()
        {
            LeanTween.alphaCanvas(GetComponent<CanvasGroup>(), 1f, 0.2f);
            LeanTween.alphaCanvas(backParent.GetComponent<CanvasGroup>(), 1f, 0.2f);
        }

        public void PreviewCenterBathyscaphe(bool withoutAnimation)
        {
            previewer.ShowStatistic(centerItem.Value, withoutAnimation);
            HideArrows();
        }

        public void OnSchemeHided()
        {
            if (firstHided)
            {
                firstHided = false;
            }
            else
            {
                scrollPaginator.MoveToIndex(currentPageIndex + 1, false);
            }
        }

        public void OnSchemeShowed()
        {
            UpdateArrow();
        }

        public void HideArrows()
        {
            leftButton.interactable = false;
            rightButton.interactable = false;
            LeanTween.alphaGraphic(leftArrow, 0f, 0.2f);
            LeanTween.alphaGraphic(rightArrow, 0f, 0.2f);
        }

        internal void InstallFinished()
        {
            // Only a Closing state becomes Installed, and the arrows that were hidden during
            // installation are refreshed then.
            if (installState.Value == ItemInstallState.Closing)
            {
                installState.Value = ItemInstallState.Installed;
                UpdateArrow();
            }
        }

        private void UpdateArrow()
        {
            // Does nothing when there is no centre item or it carries no bathyscaphe.
            if (!(centerItem.Value == null) && centerItem.Value.Bathyscaphe != null)
            {
                int id = centerItem.Value.Bathyscaphe.Id;
                // While the info panel is open both arrows stay hidden and disabled.
                if (infoPanel.IsShow)
                {
                    HideArrows();
                    return;
                }
                // Id 1 is treated as the first bathyscaphe, so its left button is disabled at
                // once.
                if (id == 1)
                {
                    leftButton.interactable = false;
                    LeanTween.alphaGraphic(leftArrow, 0f, 0.2f);
                }
                else
                {
                    // The left button becomes clickable only after the fade-in completes.
                    LeanTween.alphaGraphic(leftArrow, 1f, 0.2f).setOnComplete(delegate
                   {
                       leftButton.interactable = true;
                   });
                }
                // The last reachable id is the number of old, not-crafted and crafted bathyscaphes
                // plus 2, capped at the total. With 1, 2 and 3 of those and 10 in all it is min(8,
                // 10) = 8, and the right arrow hides on id 8.
                bool rightArrowActive = (id != Mathf.Min(module.OldBathyscaphes.Count + module.NotCraftedBathyscaphes.Count + module.CraftedBathyscaphes.Count + 2, module.AllBathyscaphes.Count));
                LeanTween.alphaGraphic(rightArrow, (float)(rightArrowActive ? 1 : 0), 0.2f).setOnComplete(delegate
                {
                    rightButton.interactable = rightArrowActive;
                });
                if (rightArrowActive == true)
                    LeanTween.alphaGraphic(rightArrow, 1f, 0.2f).setOnComplete(delegate
                {
                    rightButton.interactable = true;
                });
                else
                {
                    rightButton.interactable = false;
                    LeanTween.alphaGraphic(rightArrow, 0f, 0.2f);
                }
                infiniteController.Invalidate();
            }
        }


        internal void EnableOnlyBathyscaphesMode()
        {
            onlyBathyscaphes = true;
            // Reuses the scheme-hidden step: the first call only clears firstHided, and later
            // calls advance one page.
            OnSchemeHided();
        }

        private void OnClickArrowsButton(int index)
        {
            soundManager.Play(TypesOfSound.Tap, -1);
            // Both buttons stay disabled until a page selection refreshes the arrows, so repeated
            // taps cannot queue several moves.
            leftButton.interactable = false;
            rightButton.interactable = false;
            scrollPaginator.MoveToIndex(index, false);
        }

        private void OnPageSelected(int pageIndex)
        {
            currentPageIndex = pageIndex;
            // The page is an offset from startItemIndex: start 3 and page 2 give index 5. The
            // range check below turns any index past the list into null, and then the centre item
            // is left unchanged.
            int index = Mathf.Clamp(startItemIndex + pageIndex, 0, adapter.Length);
            Bathyscaphe bathyscaphe = (index >= 0 && index < module.AllBathyscaphes.Count) ? module.AllBathyscaphes[index] : null;
            if (bathyscaphe != null)
            {
                RectTransform content = scrollView.GetComponent<ScrollRect>().content;
                // Finds the child bound to the chosen bathyscaphe and marks it centred; every other
                // child has its IsCenterItem flag cleared.
                bool found = false;
                for (int i = 0; i < content.childCount; i++)
                {
                    BathyscapheStoreItem item = content.GetChild(i).GetComponent<BathyscapheStoreItem>();
                    // Children with no bathyscaphe are skipped and keep their current flag.
                    if (item.Bathyscaphe != null)
                    {
                        // Only the first child with the matching Id is centred; later children
                        // with the same Id have the flag cleared.
                        if (!found && item.Bathyscaphe.Id == bathyscaphe.Id)
                        {
                            item.IsCenterItem = true;
                            centerItem.Value = item;
                            found = true;
                            continue;
                        }
                        item.IsCenterItem = false;
                    }
                }
            }
            // The arrows are refreshed even when no bathyscaphe matched the page.
            UpdateArrow();
        }

        private void ItemInstalled(BathyscapheStoreItem item)
        {
            // The state is set before the item is emitted, so subscribers already see Showing.
            installState.Value = ItemInstallState.Showing;
            onBathyscapheReadyToInstall.OnNext(item);
            HideArrows();
        }

        private void PreviewBathyscaphe(BathyscapheStoreItem item)
        {
            previewer.ShowStatistic(item, false);
            HideArrows();
        }

        private void OnOffsetChanged(float offset)
        {
            bathyscapheOffset = offset;
        }




        /// <summary>
        /// Gives store items read access to the panel's private layout state through the item's
        /// provider interface.
        /// </summary>
        private class BathyscaphePositionProvider : BathyscapheStoreItem.IBathyscaphePositionProvider
        {
            private BathyscapheStorePanel panel;

            public BathyscaphePositionProvider(BathyscapheStorePanel panel)
            {
                this.panel = panel;
            }

            bool BathyscapheStoreItem.IBathyscaphePositionProvider.HasPositionForCenterItem
            {
                get
                {
                    // Reports a position for the centre item only when the info panel is shown and
                    // only-bathyscaphes mode is off.
                    return !panel.onlyBathyscaphes && panel.infoPanel.IsShow;
                }
            }

            float BathyscapheStoreItem.IBathyscaphePositionProvider.Y
            {
                get
                {
                    // Example: an anchor at Y 500 and an offset of 100 give 450.
                    return panel.bathyscaphePos.position.y - panel.bathyscapheOffset / 2f;
                }
            }

            float BathyscapheStoreItem.IBathyscaphePositionProvider.CenterItemY
            {
                get
                {
                    // Reads the centre item's controller, so a centre item must already be set.
                    return panel.centerItem.Value.BathyscapheController.RectTransform.position.y;
                }
            }
        }
    }
}
