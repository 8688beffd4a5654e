/*
 * Turns the storage's total amount into a bounded count of visual resource items and tells a view,
 * through three observables, when to add or remove items. The capacity divided by
 * maxVisualResources gives the amount each item stands for. UpdateResources compares which ratio
 * bucket the current total falls in against the last accepted total, and emits one event per item
 * to add or remove. Each event carries a resource id chosen at random, weighted by the production
 * speed of the current level's providers. A capacity change clears all items and rebuilds them
 * from zero at the new ratio. The constructor emits nothing, so callers invoke UpdateResources
 * themselves, and Dispose completes the streams.
 */
using System;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using DrasaRa.Common;
using UniRx;


namespace DrasaRa.Bathyscapher.ViewModel.UI.NavigationBar.Storage
{
    public class StorageResourcesUpdater : IDisposable
    {
        private ResourceStorage storage;
        private LevelProcessor levelProcessor;

        /// <summary>
        /// Holds the storage amount represented by one visual item; for example, a capacity of 1000
        /// with 20 max items gives 50.
        /// </summary>
        private ResourceAmount resourceRatio;

        /// <summary>
        /// Holds the total at the last time items changed. It only advances when at least one item
        /// is emitted, so small gains accumulate until they cross a bucket boundary.
        /// </summary>
        private ResourceAmount prevAmountForRatio;

        private int maxVisualResources;

        Subject<int> needCreateResource = new Subject<int>();
        Subject<int> needDeleteResource = new Subject<int>();
        Subject<Unit> needDeleteAllResources = new Subject<Unit>();

        private IDisposable subscription;


        public StorageResourcesUpdater(ResourceStorage storage, LevelProcessor levelProcessor, int maxVisualResources)
        {
            this.storage = storage;
            this.levelProcessor = levelProcessor;

            // The subscription is kept only so that Dispose can release it.
            this.subscription = storage.OnCapacityUpdate.Subscribe(OnCapacityUpdated);

            this.maxVisualResources = maxVisualResources;
            SetupResourcesAmount();
        }

        public IObservable<int> NeedCreateResource
        {
            get
            {
                return needCreateResource;
            }
        }

        public IObservable<int> NeedDeleteResource
        {
            get
            {
                return needDeleteResource;
            }
        }

        public IObservable<Unit> NeedDeleteAllResources
        {
            get
            {
                return needDeleteAllResources;
            }
        }

        /// <summary>
        /// Unsubscribes from capacity updates first, then completes all three streams so their
        /// subscribers finish.
        /// </summary>
        public void Dispose()
        {
            RxUtils.SafeUnsubscribe(ref subscription);

            needCreateResource.OnCompleted();
            needDeleteResource.OnCompleted();
            needDeleteAllResources.OnCompleted();
        }
 
        /// <summary>
        /// Resetting the baseline to zero means the next UpdateResources recreates items for the
        /// whole current total, after the view has removed everything.
        /// </summary>
        public void CleanAllResources()
        {
            prevAmountForRatio = 0;

            needDeleteAllResources.OnNext(Unit.Default);
        }

        public void UpdateResources()
        {
            ResourceAmount storageAmount = storage.TotalAmount;

            ResourceAmount difference = storageAmount - prevAmountForRatio;

            if (UpdateVisualResource(difference))
            {
                // Leaves the baseline untouched when no item changed, so the remainder below one
                // ratio step is not lost.
                prevAmountForRatio = storageAmount;
            }
        }
        

        private void OnCapacityUpdated(ResourceAmount newCapacity)
        {
            UpdateCapacity(newCapacity);
        }

        private void SetupResourcesAmount()
        {
            prevAmountForRatio = 0;

            resourceRatio = storage.Capacity / maxVisualResources;
        }


        /// <summary>
        /// Returns true only when at least one create or delete event was emitted. The int casts
        /// drop the fractional part of each bucket index.
        /// </summary>
        private bool UpdateVisualResource(ResourceAmount difference)
        {
            // With a ratio of 50, going from 30 to 130 gives 2 new items and from 130 to 70 gives 1 removal.
            int amount = (int)(storage.TotalAmount / resourceRatio) - (int)(prevAmountForRatio / resourceRatio);

            if (amount != 0)
            {
                if (amount > 0)
                {
                    CreateResource(amount);
                }
                else
                {
                    DeleteResource(-amount);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds weights keyed by resource id from the meta level's providers; a later provider
        /// with the same id overwrites the earlier weight. Ids with faster production are picked
        /// more often.
        /// </summary>
        private int GetRandomResourceId()
        {
            var resourceProviders = levelProcessor.MetaLevel.ResourceProviders;

            var probabilityMap = new System.Collections.Generic.Dictionary<int, float>();

            foreach (var rp in resourceProviders)
            {
                probabilityMap[rp.ResourceId] = (float)rp.ProductionSpeed;
            }

            int resourceId = RandomUtils.GetRandomKeyFromPorbabilityMap(probabilityMap);

            return resourceId;
        }

        private void CreateResource(int amount)
        {
            for (int i = 0; i < amount; i++)
            {
                int resourceId = GetRandomResourceId();
                needCreateResource.OnNext(resourceId);
            }
        }

        /// <summary>
        /// Picks the ids to remove at random in the same way as creation, so a removed id need not
        /// match any id that was created.
        /// </summary>
        private void DeleteResource(int amount)
        {
            for (int i = 0; i < amount; i++)
            {
                int resourceId = GetRandomResourceId();
                needDeleteResource.OnNext(resourceId);
            }
        }
        
        /// <summary>
        /// Clears first, which also zeroes the baseline, then switches the ratio, then rebuilds.
        /// With a total of 300, a new capacity of 2000 and 20 max items, the ratio becomes 100, and
        /// 3 items are created.
        /// </summary>
        private void UpdateCapacity(ResourceAmount newCapacity)
        {
            CleanAllResources();

            resourceRatio = newCapacity / maxVisualResources;

            UpdateResources();
        }
    }
}
