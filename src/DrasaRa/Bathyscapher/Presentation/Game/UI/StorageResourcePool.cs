/*
 * Pools storage resource icons and parents each one that is created or despawned under a container
 * GameObject. The container is made on first use and named by the concrete subclass, so idle icons
 * leave the UI hierarchy until a caller reparents them. The foreground pool's maxResources caps
 * the filler's serialized foreground limit.
 */
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.UI {
    public abstract class StorageResourcePool : MonoMemoryPool<StorageResourceBehaviour> {

        private GameObject container;

        protected abstract string GameObjectName { get; }

        protected override void OnCreated(StorageResourceBehaviour item) {
            base.OnCreated(item);
            PutItem(item);
        }

        protected override void OnDespawned(StorageResourceBehaviour item) {
            base.OnDespawned(item);
            PutItem(item);
        }

        private void PutItem(StorageResourceBehaviour item) {
            if (container == null) {
                container = new GameObject(GameObjectName);
            }

            item.transform.SetParent(container.transform);
        }
    }

    public sealed class StorageForegroundResourcePool : StorageResourcePool {

        public const int maxResources = 120;

        protected override string GameObjectName => "ForegroundPool";
    }

    public sealed class StorageBackgroundResourcePool : StorageResourcePool {

        protected override string GameObjectName => "BackgroundPool";
    }
}
