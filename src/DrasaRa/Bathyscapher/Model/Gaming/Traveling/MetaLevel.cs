/*
 * Builds the aggregate state of a position in the level sequence: the highest location reached
 * and, per resource id, the summed production speed of every level up to and including the current
 * one. The constructor folds the sorted level list, ReadMetaStateFromLevel merges one more level
 * into the existing totals, and both rebuild the public provider list through
 * SetResourceProviders. LocationId is exposed as an observable that GamingManager uses to reset
 * the paywall.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorroLor.Utils.Collections;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using UniRx;

namespace DrasaRa.Bathyscapher.Model.Gaming.Traveling
{
    public class MetaLevel
    {
        #region static Adapters

        /// <summary>
        /// Providers whose speed does not exceed this threshold are dropped when the list is
        /// rebuilt.
        /// </summary>
        private static readonly ResourceAmount minimalProductionSpeed = new ResourceAmount(0.0000001);

        #endregion


        #region Fields

        private List<ResourceProvider> resourceProviders;
        private IList<ResourceProvider> immutableResourceProviders;

        private ResourceAmount totalResourcePerSecond = ResourceAmount.zero;
        private IntReactiveProperty locationId = new IntReactiveProperty();

        #endregion


        #region Properties

        public int LocationId
        {
            get { return locationId.Value; }
            private set { locationId.Value = value; }
        }

        public IList<ResourceProvider> ResourceProviders { get { return immutableResourceProviders; } }
        public ResourceAmount TotalResourcePerSecond { get { return totalResourcePerSecond; } }

        public IObservable<int> OnLocationIdChanged { get { return locationId; } }

        #endregion


        #region .ctor

        public MetaLevel(Level level, IEnumerable<Level.Base> inLevelsBase, int initialLocation)
        {
            int location = initialLocation;
            Level.Base lastLevel = null;
            var providersDictionary = new Dictionary<int, ResourceProvider>();
            // A null level gives id 0, so only levels with an Id of 0 or less are folded in.
            int levelId = (level != null) ? level.Id : 0; ;
            List<Level.Base> NewLevels = new List<Level.Base>(inLevelsBase);
            // Levels are sorted by Id ascending so the loop can stop at the first Id above the
            // current level. For example, with levels 1 {resource 2: 0.5} and 2 {resource 2: 0.25}
            // and current level 2, resource 2 gets speed 0.75.
            NewLevels.Sort((Level.Base x, Level.Base y) => { return x.Id - y.Id; });
            foreach (Level.Base levelBase in NewLevels)
            {
                if (levelBase.Id > levelId)
                {
                    break;
                }
                if(lastLevel == null)
                {
                    lastLevel = levelBase;
                }

                // The location can only rise, never fall below initialLocation.
                if (location < levelBase.location)
                {
                    location = levelBase.location;
                }
                var resources = levelBase.resources;
                if (resources != null)
                {
                    foreach (var resource in resources)
                    {
                        AddResource(resource.Key, resource.Value, providersDictionary);
                    }
                }
            }

            LocationId = location;

            SetResourceProviders(providersDictionary);
        }

        #endregion


        #region Methods

        /// <summary>
        /// Tries the index id − 1 first, on the chance that providers sit in resource-id order. For
        /// example, id 3 checks index 2. If that slot is missing or holds another resource, it
        /// falls back to a linear search, which returns null when there is no match.
        /// </summary>
        public ResourceProvider GetProviderByResourceId(int id)
        {
            int i = id - 1;
            ResourceProvider r = null;
            if (i >= 0 && resourceProviders.Count > i)
            {
                r = resourceProviders[i];
            }
            if (r != null && r.ResourceId != id)
            {
                r = null;
            }
            if (r != null)
            {
                return r;
            }
            return resourceProviders.Find(p => p.ResourceId == id);
        }

        public void ReadMetaStateFromLevel(Level level)
        {
            if (level == null)
            {
                return;
            }
            // As in the constructor, the location is only raised.
            if (LocationId < level.BaseData.location)
            {
                LocationId = level.BaseData.location;
            }
            if (level.BaseData.resources != null)
            {
                // Providers already dropped by the speed threshold are absent here, so a resource
                // below the threshold restarts from this level's value.
                var currentProvidersDict = resourceProviders.ToDictionary(p => p.ResourceId, p => p);
                foreach (var resource in level.BaseData.resources)
                {
                    AddResource(resource.Key, resource.Value, currentProvidersDict);
                }

                SetResourceProviders(currentProvidersDict);
            }
        }

        private void AddResource(int resourceId, float resProductionSpeed, Dictionary<int, ResourceProvider> providers)
        {
            ResourceProvider resProvider;
            if (providers.TryGetValue(resourceId, out resProvider))
            {
                resProvider.ProductionSpeed += resProductionSpeed;
            }
            else
            {
                providers[resourceId] = new ResourceProvider(resourceId, resProductionSpeed);
            }

            // This running total is replaced when SetResourceProviders recomputes it from the kept
            // providers.
            totalResourcePerSecond += resProductionSpeed;
        }

        private void SetResourceProviders(Dictionary<int, ResourceProvider> providers)
        {
            // Filters by the threshold and then recomputes the total only from the providers that
            // remain.
            resourceProviders = providers.Values.Where(rp => rp.ProductionSpeed > minimalProductionSpeed).ToList();
            immutableResourceProviders = resourceProviders.ToImmutable();

            totalResourcePerSecond = ResourceAmount.zero;
            foreach (var resProvider in resourceProviders)
            {
                totalResourcePerSecond += resProvider.ProductionSpeed;
            }
        }

        #endregion
    }
}
