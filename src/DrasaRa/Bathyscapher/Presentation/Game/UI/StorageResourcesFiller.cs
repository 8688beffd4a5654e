/*
 * Fills the storage view with falling resource icons of two kinds. Foreground icons follow
 * StorageResourcesUpdater: its create events queue ids that FixedUpdate spawns one per step, its
 * delete events despawn a matching icon, and its delete-all event clears both kinds. Background
 * icons appear on a timer while the storage is not full, oxygen is not empty and the paywall is
 * off; each takes a random id weighted by stored amounts and is despawned once it falls below the
 * container. Both kinds start at a random x at resourceSpawnY and then move by their own
 * Rigidbody2D. Inject must run before Awake, which builds the updater from the injected storage.
 */
using System;
using System.Collections.Generic;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Paywall;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using DrasaRa.Bathyscapher.ViewModel;
using DrasaRa.Bathyscapher.ViewModel.UI.NavigationBar.Storage;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using ObservableExtensions = UniRx.ObservableExtensions;
using DrasaRa.Common;


namespace DrasaRa.Bathyscapher.Presentation.Game.UI {

    public class StorageResourcesFiller : MonoBehaviour {
        [SerializeField] private RectTransform resourceContainer;
        [SerializeField] private float resourceSpawnY = 50.0f;
        /// <summary>
        /// Foreground icon limit passed to the updater, bounded by the pool constant.
        /// </summary>
        [SerializeField] [Range(0, StorageForegroundResourcePool.maxResources)]
        private int maxForegroundResources = StorageForegroundResourcePool.maxResources;

        private const float bgAppearInterval = 0.2f;
        private const float bgAcelerateValue = 0.5f;
        /// <summary>
        /// When set, each background spawn interval is halved, from 0.2 s to 0.1 s.
        /// </summary>
        [HideInInspector] public bool bgAccelerated;

        private CompositeDisposable subscription = new CompositeDisposable();

        private ResourceStorage resourceStorage;
        private OxygenStorage oxygenStorage;
        private LevelProcessor levelProcessor;
        private ResourceIconContainer iconContainer;

        private StorageForegroundResourcePool fgPool;
        private StorageBackgroundResourcePool bgPool;

        private List<StorageResourceBehaviour> fgResources = new List<StorageResourceBehaviour>();
        private List<StorageResourceBehaviour> bgResources = new List<StorageResourceBehaviour>();

        /// <summary>
        /// Ids waiting for a foreground icon, so a burst of create events is spread over physics
        /// steps instead of spawning at once.
        /// </summary>
        private LinkedList<int> resourcesForCreate = new LinkedList<int>();

        private StorageResourcesUpdater resUpdater;

        private PaywallManager paywallManager;

        /// <summary>
        /// Background icons go to index 0, ahead of their siblings, so later UI siblings render
        /// over them; foreground icons are placed at index 1.
        /// </summary>
        private const int backgroundSiblingIndex = 0;
        private const int foregroundSiblingIndex = 1;

        private const float bgDeleteInterval = 0.3f;
        private float bgDeleteTimer = bgDeleteInterval;

        private float bgAppearTimer = 0.0f;

        [Inject]
        private void Inject(
                ResourceIconContainer iconContainer,
                StorageForegroundResourcePool foregroundResourcePool,
                StorageBackgroundResourcePool backgroundResourceBehaviourPool,
                IGamingManager manager
        )
        {
            this.iconContainer = iconContainer;
            fgPool = foregroundResourcePool;
            bgPool = backgroundResourceBehaviourPool;
            resourceStorage = manager.State.BathyscapheModule.ResourceStorage;
            oxygenStorage = manager.State.BathyscapheModule.OxygenStorage;

            levelProcessor = manager.State.Journey.LevelProcessor;

            paywallManager = manager.State.PaywallManager;
        }

        private void Awake() {
            resUpdater = new StorageResourcesUpdater(resourceStorage, levelProcessor, maxForegroundResources);

            // Updater events are routed into the handlers below and released with the rest of the
            // subscription in OnDestroy.
            resUpdater.NeedCreateResource.Subscribe(NeedCreateForegroundResource).AddTo(subscription);
            resUpdater.NeedDeleteResource.Subscribe(NeedDeleteForegroundResource).AddTo(subscription);
            resUpdater.NeedDeleteAllResources.Subscribe(NeedDeleteAllResource).AddTo(subscription);
        }

        private void FixedUpdate() {
            UpdateForegroundResources();
            UpdateBackgroundResources();

            // Inside FixedUpdate, Time.deltaTime reports the fixed step, so the background check
            // runs about every 0.3 s of game time.
            bgDeleteTimer -= Time.deltaTime;
            if(bgDeleteTimer <= 0) {
                InfrequentUpdate();
                bgDeleteTimer = bgDeleteInterval;
            }

            // At most one queued icon is created per step, so five queued ids take five steps.
            if(resourcesForCreate.Count > 0) {
                int createId = resourcesForCreate.First.Value;
                resourcesForCreate.RemoveFirst();
                CreateForegroundResource(createId);
            }
        }

        private void InfrequentUpdate() {
            CheckBackgroundResourcesForDelete();
        }

        private void OnDisable() {
            resUpdater.CleanAllResources();
        }

        private void OnDestroy() {
            RxUtils.SafeUnsubscribe(ref subscription);
            resUpdater.Dispose();
        }

        // обработка запросов из resources updater
        private void NeedCreateForegroundResource(int id) {
            resourcesForCreate.AddLast(id);
        }

        private void NeedDeleteForegroundResource(int id) {
            DeleteForegroundResource(id);
        }

        private void NeedDeleteAllResource(Unit unit) {
            ClearForegroundResources();
            CleanBackgroundResources();
        }

        private void UpdateForegroundResources() {
            resUpdater.UpdateResources();
        }

        private void UpdateBackgroundResources() {
            // No background icon spawns while any of these conditions holds, and the timer also
            // stands still.
            if(resourceStorage.IsFull
                || oxygenStorage.IsEmpty
                || paywallManager.CurrentPaywall.IsEnabled) {
                return;
            }

            // The timer starts at 0, so the first background icon spawns on the first step the
            // conditions allow.
            bgAppearTimer -= Time.deltaTime;
            if (bgAppearTimer <= 0) {
                bgAppearTimer = bgAppearInterval;
                if(bgAccelerated) {
                    bgAppearTimer *= bgAcelerateValue;
                }
                CreateNewBackgroundResource();
            }
        }

        private void CreateNewBackgroundResource() {
            // The pooled icon is reparented into the container, since the pool keeps idle icons
            // under its own object.
            var res = bgPool.Spawn();
            {
                var transform = res.transform;
                transform.SetParent(resourceContainer);
                transform.SetSiblingIndex(backgroundSiblingIndex);

                res.ResourceId = RandomResourceIdFromStorage();

                SetupResourcePosition(res);
                SetupResourceIcon(res);
            }

            bgResources.Add(res);
        }

        private void SetupResourcePosition(StorageResourceBehaviour resource) {
            var contRect = resourceContainer.rect;

            // The x range is inset by one icon width on each side; a container width of 400 and an
            // icon width of 40 give -160 to 160.
            float xMin = -contRect.width / 2.0f + resource.RectTransform.rect.width;
            float xMax = contRect.width / 2.0f - resource.RectTransform.rect.width;

            float randomX = UnityEngine.Random.Range(xMin, xMax);
            var resourceSpawnPos = new Vector2(randomX, resourceSpawnY);

            resource.Body.isKinematic = true; // подавляем смещение тела и графической части
            resource.transform.localPosition = resourceSpawnPos;
            resource.Body.isKinematic = false;
        }

        private void SetupResourceIcon(StorageResourceBehaviour resource) {
            ResourceIconContainer.ResourceIcons iconPair;
            bool success = iconContainer.TryGetResourceIcons(resource.ResourceId, out iconPair);

            // If there are no icons for the id, the sprite is left as the pooled item had it.
            if(success) {
                resource.Icon = iconPair.GetRandomInGameSprite();
            }
        }

        /// <summary>
        /// Выбирает рандомный id ресурса на основе данных из хранилища
        /// </summary>
        /// <returns>Id ресурса</returns>
        private int RandomResourceIdFromStorage() {
            //рассчитываем вероятности на основе тек. заполнения каждого ресурса
            Dictionary<int, float> probMap = new Dictionary<int, float>();
            foreach (var res in resourceStorage.AppearedResources) {
                // Each appeared resource is weighted by its amount relative to capacity, so
                // resources stored in larger amounts fall more often in the background.
                float prob = (float) (resourceStorage.GetResourceAmount(res.Id) / resourceStorage.Capacity);
                probMap[res.Id] = prob;
            }

            int randomId = RandomUtils.GetRandomKeyFromPorbabilityMap(probMap);
            return randomId;
        }

        private void CheckBackgroundResourcesForDelete() {
            var contRect = resourceContainer.rect;
            float yMin = -contRect.height / 2.0f;

            for (int i = 0; i < bgResources.Count; i++) {
                var res = bgResources[i];

                // An icon whose body has dropped below the container's lower half-height is
                // returned to the pool.
                if(res.Body.position.y < yMin) {
                    bgPool.Despawn(res);
                    bgResources.Remove(res);
                }
            }
        }

        private void CreateForegroundResource(int id) {
            var res = fgPool.Spawn();
            {
                var tr = res.transform;
                tr.SetParent(resourceContainer);
                tr.SetSiblingIndex(foregroundSiblingIndex);

                res.ResourceId = id;

                SetupResourcePosition(res);
                SetupResourceIcon(res);
            }

            fgResources.Add(res);
        }
        
        private void DeleteForegroundResource(int id)
        {
            StorageResourceBehaviour delete = null;            
            
            // Only the first icon with the id is removed; if none matches, nothing changes.
            for(int i = 0; i < fgResources.Count; i++) {
                var res = fgResources[i];                
                if (res.ResourceId != id)
                {
                    continue;
                }                
                                    
                delete = res;
                fgResources.RemoveAt(i);
                
                break;
            }
        
            if(delete == null)
            {
                return;
            }
                        
            fgPool.Despawn(delete);
        }

        private void ClearForegroundResources() {
            // Queued creates are dropped too, so icons requested before a clear are never spawned.
            resourcesForCreate.Clear();

            // The loop runs once per original item and always takes index 0, emptying the list
            // from front to back.
            for (int i = fgResources.Count - 1; i >= 0; --i) {
                var res = fgResources[0];
                fgResources.RemoveAt(0);
                fgPool.Despawn(res);
            }
        }

        private void CleanBackgroundResources() {
            for (int i = bgResources.Count - 1; i >= 0; --i) {
                var res = bgResources[0];
                bgResources.RemoveAt(0);
                bgPool.Despawn(res);
            }
        }
    }
}
