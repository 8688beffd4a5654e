/*
 * Supplies store items to an infinite list. It creates item objects through the Zenject container,
 * routes each item's install and preview events into two shared subjects, and binds or clears
 * bathyscaphe data by index. The module's lists set how many indices are valid. Every item
 * subscription is collected in one CompositeDisposable, which Dispose releases.
 */
using System;
using DrasaRa.Bathyscapher.Model.Gaming;
using UniRx;
using UnityEngine;
using UnityEngine.UI.Additional;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.BathyscapheStore
{
    public class BathyscapheStoreInfiniteAdapter : InfiniteAdapter, IDisposable
    {
        public float centerPosition;
        public float offset;

        private DiContainer container;
        private BathyscapheStoreItem.IBathyscaphePositionProvider  positionProvider;
        private RectTransform scrollView;
        private GameObject backParent;
        
        private readonly Subject<BathyscapheStoreItem> onItemInstalled = new Subject<BathyscapheStoreItem>();
        public IObservable<BathyscapheStoreItem> OnItemInstalled => onItemInstalled;
        
        private readonly Subject<BathyscapheStoreItem> onPreviewRequested = new Subject<BathyscapheStoreItem>();
        public IObservable<BathyscapheStoreItem> OnPreviewRequested => onPreviewRequested;

        private CompositeDisposable subscription = new CompositeDisposable();
        public BathyscapheModule Module { get; private set; }

        public BathyscapheStoreInfiniteAdapter(DiContainer container, BathyscapheModule module, BathyscapheStoreItem.IBathyscaphePositionProvider  positionProvider, RectTransform scrollView, GameObject backParent)
        {
            Module = module;
            this.container = container;
            this.positionProvider = positionProvider;
            this.scrollView = scrollView;
            this.backParent = backParent;
        }

        /// <summary>
        /// Adds the old, not-crafted and crafted counts plus two, capped at the total count. For
        /// example, 3 + 4 + 1 + 2 = 10 gives 10 with 20 entries, but 8 with 8 entries. Since the
        /// result never exceeds AllBathyscaphes.Count, any index passing IsValidIndex is a valid
        /// index into that list.
        /// </summary>
        public int Length => Mathf.Min(Module.OldBathyscaphes.Count + Module.NotCraftedBathyscaphes.Count + Module.CraftedBathyscaphes.Count + 2, 
            Module.AllBathyscaphes.Count);
        
        public override bool IsValidIndex(int index) => index >= 0 && index < Length;

        public override GameObject InstantiatePrefab(GameObject prefab)
        {
            var obj = container.InstantiatePrefab(prefab);
            
            var item = obj.GetComponent<BathyscapheStoreItem>();
            // Moves the item's back object under the shared back parent, outside the item's own
            // hierarchy.
            item.Back.transform.SetParent(backParent.transform);
            item.PositionProvider = positionProvider;
            item.StatisticController.SetPositionData(centerPosition, offset);
            // Subscriptions are added for every created item and are only released together in
            // Dispose.
            item.OnInstallBathyscaphe.Subscribe(onItemInstalled.OnNext).AddTo(subscription);
            item.OnPreviewRequested.Subscribe(onPreviewRequested.OnNext).AddTo(subscription);
            // Sets the centre to the view's x plus half its width. A position x of 100 and a width
            // of 600 give 400.
            item.ScrollPositionBathyscaphe.xPosCenter = scrollView.position.x + scrollView.sizeDelta.x / 2f;
            return obj;
        }

        public override void BindItem(GameObject itemObject, int index, int type)
        {
            itemObject.GetComponent<BathyscapheStoreItem>().SetData(Module.AllBathyscaphes[index], index, Module.AllBathyscaphes.Count);
        }

        public override void UnbindItem(GameObject itemObject, int index, int type)
        {
            // Clears the item with null data and zero index and count when it leaves the list.
            itemObject.GetComponent<BathyscapheStoreItem>().SetData(null,0, 0);
        }

        public void Dispose()
        {
            RxUtils.SafeUnsubscribe(ref subscription);
        }
    }
}
