/*
 * Supplies rows to an infinite scrolling list: one opened row per resource that has appeared in
 * the storage, then closed placeholder rows and, while partial sale is unavailable, a final
 * subscription row. RefreshList recomputes that row count and rebuilds the sorted resource list
 * when the subscription changes or a new resource appears, then resets the controller. BindItem
 * and UnbindItem attach views to rows and keep the bound ResourceItems and their show animators in
 * linked lists that ShowItems and UpdateAllItemsAmount walk. Selection data is forwarded from the
 * crafting adapter, and MarkItem instances are pooled for reuse.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI.Additional;

using UniRx;
using Zenject;

using TorroLor;
using TorroLor.Resolutor;

using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.Model.Shoping;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Hold
{
    public class HoldInfiniteAdapter : InfiniteAdapter, IDisposable
    {
        #region ItemType
        /// <summary>
        /// Row kinds in list order: resources first, then placeholders, with the subscription row
        /// only ever at the last index. The numeric values are what GetTypeByIndex returns and what
        /// BindItem and UnbindItem cast back.
        /// </summary>
        private enum ItemType
        {
            Opened = 0,
            Closed = 1,
            Subscription = 2
        }
        #endregion

        #region Consts
        /// <summary>
        /// Minimum row counts used by RefreshList. With partial sale, opened and closed rows
        /// together number at least 4, with at least 2 closed. Without it, they number at least 6,
        /// with no minimum of closed rows.
        /// </summary>
        private const int resourceCountAdditionalWithSub = 4;
        private const int resourceCountAdditional = 6;
        private const int withSubMinClosedCount = 2;
        private const int withoutSubClosedCapCount = 0;
        #endregion

        #region Fields
        private ISubscriptionModule subscriptionModule = null;
        private DiContainer container = null;
        private ResourceStorage storage = null;
        private Atlas atlas = null;
        private List<Resource> resources = new List<Resource>();
        private MarkItem markPrefab = null;
        private RectTransform root = null;
        private RectTransform screenRectTransform = null;
        private CraftingItemsInfiniteAdapter craftingAdapter = null;
        /// <summary>
        /// Index of a row that should blink on its next bind; -1 means none.
        /// </summary>
        private int boughtItemIndex = -1;
        private int allItemsCount = 0;
        private bool disposed = false;

        /// <summary>
        /// Views currently bound: BindItem adds to these lists and UnbindItem removes from them.
        /// RefreshList clears the resource items and GenerateResourcesList clears the animators.
        /// </summary>
        private LinkedList<ResourceItem> bindedResItems = new LinkedList<ResourceItem>();
        private LinkedList<ResourceItemShowAnimator> animatorItems = new LinkedList<ResourceItemShowAnimator>();
        private LinkedList<MarkItem> marks = new LinkedList<MarkItem>();

        private CompositeDisposable subscription = new CompositeDisposable();
        #endregion

        #region Constructor
        public HoldInfiniteAdapter(DiContainer container, ResourceStorage storage, CraftingItemsInfiniteAdapter craftingAdapter, MarkItem markPrefab, RectTransform root, Color bathyscapheColor, RectTransform screenRectTransform, ISubscriptionModule subscriptionModule)
        {
            this.screenRectTransform = screenRectTransform;
            this.container = container;
            this.storage = storage;
            this.craftingAdapter = craftingAdapter;
            this.markPrefab = markPrefab;
            this.root = root;
            BathyscapheColor = bathyscapheColor;
            this.subscriptionModule = subscriptionModule;

            // This is subscribed before the first refresh. Each of these events rebuilds the row
            // list, because the subscription state changes the placeholder count and decides
            // whether a subscription row exists.
            subscriptionModule.OnChangeSubscription.Subscribe(_ =>
            {
                RefreshList();
            }).AddTo(subscription);

            RefreshList();

            storage.OnNewResource.Subscribe(_ =>
            {
                RefreshList();
            }).AddTo(subscription);

            // A bought license changes the order CompareResources gives, but this handler only
            // scrolls to the top and does not rebuild the list.
            storage.Licensor.OnLicenseBought.Subscribe(_ =>
            {
                ToTop();
            }).AddTo(subscription);
        }
        #endregion

        #region Properties
        public Color BathyscapheColor
        {
            get;
            private set;
        }

        public Bathyscaphe SelectedBathyscaphe
        {
            get
            {
                return craftingAdapter.SelectedBathyscaphe;
            }
        }

        public Detail SelectedDetail
        {
            get
            {
                return craftingAdapter.SelectedDetail;
            }
        }

        public IList<Bathyscaphe> Bathyscaphes
        {
            get
            {
                return craftingAdapter.Bathyscaphes;
            }
        }

        public IList<Detail> Details
        {
            get
            {
                return craftingAdapter.Details;
            }
        }

        public LinkedList<ResourceItem> BindedResItems
        {
            get
            {
                return bindedResItems;
            }
        }

        public IObservable<Null> OnSelectionUpdate
        {
            get
            {
                return craftingAdapter.OnSelectionUpdate;
            }
        }
        #endregion

        #region Properties(private)
        /// <summary>
        /// Queried anew on every call, so row types and counts follow the current subscription
        /// state.
        /// </summary>
        private bool IsPartialSaleEnabled
        {
            get
            {
                return subscriptionModule.IsThisFeatureAvailable(SubscriptionFeature.PARTIAL_SALE);
            }
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// The finalizer runs the same Dispose, and the disposed flag keeps the unsubscribe to a
        /// single run.
        /// </summary>
        ~HoldInfiniteAdapter()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;

            RxUtils.SafeUnsubscribe(ref subscription);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Reuses the first pooled mark and reactivates it, instantiating from the prefab only when
        /// the pool is empty. A newly made instance is not parented here.
        /// </summary>
        public MarkItem TakeMark()
        {
            MarkItem result;
            if (marks.Count > 0)
            {
                result = marks.First.Value;
                marks.RemoveFirst();
                result.gameObject.SetActive(true);
            }
            else
            {
                result = UnityEngine.Object.Instantiate(markPrefab);
            }
            return result;
        }

        /// <summary>
        /// A null item is ignored. Otherwise the mark moves under root, joins the tail of the pool
        /// and stays hidden until TakeMark hands it out again.
        /// </summary>
        public void ReturnMark(MarkItem item)
        {
            if (item == null)
            {
                return;
            }

            item.transform.SetParent(root);
            marks.AddLast(item);
            item.gameObject.SetActive(false);
        }

        /// <summary>
        /// Example without partial sale and 3 resources, so 7 rows: indices 0 to 2 are Opened, 3 to
        /// 5 are Closed and 6 is Subscription. With partial sale enabled, no index yields
        /// Subscription.
        /// </summary>
        public override int GetTypeByIndex(int index)
        {
            if (index < resources.Count)
            {
                return (int)ItemType.Opened;
            }

            if (index == allItemsCount - 1 && !IsPartialSaleEnabled)
            {
                return (int)ItemType.Subscription;
            }

            return (int)ItemType.Closed;
        }

        public override bool IsValidIndex(int index)
        {
            return index >= 0 && index < allItemsCount;
        }

        public override GameObject InstantiatePrefab(GameObject prefab)
        {
            return container.InstantiatePrefab(prefab);
        }

        /// <summary>
        /// For an Opened row the view is given the storage's resource, looked up by the Id of
        /// resources[index]. This relies on RefreshList having kept resources and allItemsCount
        /// consistent.
        /// </summary>
        public override void BindItem(GameObject itemObject, int index, int inType)
        {
            var type = (ItemType)inType;

            bool newItem = false;
            // A match blinks the row once and clears the marker, so later rebinds of that index do
            // not blink.
            if (boughtItemIndex == index)
            {
                newItem = true;
                boughtItemIndex = -1;
            }

            RectTransform rt = itemObject.GetComponent<RectTransform>();
            // Keeps each row as wide as the screen and leaves its height untouched.
            if (screenRectTransform.rect.width != rt.rect.width)
            {
                rt.sizeDelta = new Vector2(screenRectTransform.rect.width, rt.sizeDelta.y);
            }

            // Every row type registers its animator, so ShowItems animates placeholder and
            // subscription rows too.
            var animator = itemObject.GetComponent<ResourceItemShowAnimator>();
            animator.currentIndex = index;
            animatorItems.AddLast(animator);

            switch (type)
            {
                case ItemType.Opened:
                    var databaseResource = resources[index];
                    var resource = storage.GetResource(databaseResource.Id);
                    var item = itemObject.GetComponent<ResourceItem>();
                    item.Adapter = this;
                    item.Resource = resource;
                    if (newItem)
                    {
                        item.Blink();
                    }
                    bindedResItems.AddLast(item);
                    break;

                // Closed rows are only reactivated, and the Subscription row gets no setup here.
                case ItemType.Closed:
                    itemObject.SetActive(true);
                    break;
            }

        }

        /// <summary>
        /// Mirrors BindItem: the animator leaves the animated set. An Opened view also drops its
        /// resource, leaves the bound list and gives back its marks from index 0, and only then
        /// loses its adapter.
        /// </summary>
        public override void UnbindItem(GameObject itemObject, int index, int inType)
        {
            var type = (ItemType)inType;

            animatorItems.Remove(itemObject.GetComponent<ResourceItemShowAnimator>());

            switch (type)
            {
                case ItemType.Opened:
                    var item = itemObject.GetComponent<ResourceItem>();
                    item.Resource = null;
                    bindedResItems.Remove(item);
                    item.ReturnMarksFromIndex(0);
                    item.Adapter = null;
                    break;

                case ItemType.Closed:
                    itemObject.SetActive(false);
                    break;
            }
        }

        /// <summary>
        /// Refreshes only the rows currently bound, not resources scrolled out of view.
        /// </summary>
        public void UpdateAllItemsAmount()
        {
            foreach (var resourceItem in bindedResItems)
            {
                resourceItem.UpdatePriceCountAndButtons();
            }
        }
        #endregion

        #region Resources
        /// <summary>
        /// Copies the appeared resources and sorts them with CompareResources; the animator list is
        /// emptied at the same time.
        /// </summary>
        private void GenerateResourcesList()
        {
            resources.Clear();
            animatorItems.Clear();

            var appearsResource = storage.AppearedResources;

            resources.AddRange(appearsResource);
            resources.Sort(CompareResources);
        }
        #endregion

        #region Animations
        /// <summary>
        /// Each registered animator receives the root's height as its argument.
        /// </summary>
        public void ShowItems()
        {
            float delayStep = root.rect.height;
            foreach (var animator in animatorItems)
            {
                animator.Animate(delayStep);
            }
        }
        #endregion

        #region Controller
        /// <summary>
        /// Both jumps save the content's anchored position and write it back after the controller
        /// call, so the scroll content ends where it started. ToBottom passes the total row count
        /// as the index.
        /// </summary>
        public void ToBottom()
        {
            var contentPos = Controller.Scroll.content.anchoredPosition;

            Controller.ToIndex(allItemsCount, false);
            Controller.Scroll.content.anchoredPosition = contentPos;
        }

        public void ToTop()
        {
            var contentPos = Controller.Scroll.content.anchoredPosition;
            Controller.ToTop();
            Controller.Scroll.content.anchoredPosition = contentPos;
        }
        #endregion

        #region Compare
        /// <summary>
        /// Sort order: nulls go last, unbought licenses come before bought ones, and ties are
        /// broken by ascending Id, with equal Ids counting as equal. Example: an unbought Id 7
        /// sorts before a bought Id 2.
        /// </summary>
        private int CompareResources(Resource x, Resource y)
        {
            if (ReferenceEquals(x, y))
            {
                return 0;
            }

            if (x == null)
            {
                return 1;
            }

            if (y == null)
            {
                return -1;
            }

            if (x.Id == y.Id)
            {
                return 0;
            }

            var xBought = storage.Licensor.IsBought(x.LicenseId);
            var yBought = storage.Licensor.IsBought(y.LicenseId);
            if (xBought != yBought)
            {
                return xBought ? 1 : -1;
            }

            return x.Id - y.Id;
        }
        #endregion

        #region ResBitem
        /// <summary>
        /// Example without partial sale and 3 appeared resources: 6-3 gives 3 closed rows (floor
        /// 0), plus 1 subscription row, for 7 rows. With partial sale: 4-3 gives 1, raised to the
        /// floor of 2, with no subscription row, for 5 rows. With 8 resources and no partial sale:
        /// 6-8 is negative and is raised to 0, giving 9 rows.
        /// </summary>
        private void RefreshList()
        {
            allItemsCount = storage.AppearedResources.Count;

            bool isPartialSaleEnabled = IsPartialSaleEnabled;
            int resourceCountAdditionalDynamic = isPartialSaleEnabled ? resourceCountAdditionalWithSub : resourceCountAdditional;

            resourceCountAdditionalDynamic -= storage.AppearedResources.Count;
            var itemCount = isPartialSaleEnabled ? withSubMinClosedCount : withoutSubClosedCapCount;
            resourceCountAdditionalDynamic = Mathf.Max(resourceCountAdditionalDynamic, itemCount);

            allItemsCount += resourceCountAdditionalDynamic;
            allItemsCount += isPartialSaleEnabled ? 0 : 1;

            bindedResItems.Clear();

            GenerateResourcesList();

            // The null-conditional call lets the refresh work while no controller is set.
            Controller?.Reset();
        }
        #endregion
    }
}
