// Stand-in for Zenject's MonoMemoryPool (the library can't be had here). An installer binds a pool as in Zenject:
//     Container.BindMemoryPool<BoxBehaviour, BoxBehaviourPool>().WithInitialSize(5).FromComponentInNewPrefab(prefab)
//         .UnderTransformGroup("Boxes");
// which binds BoxBehaviourPool (one instance, made on first resolve). New items are clones of the prefab made through
// the container (so their [Inject] methods run), parented under the group/transform if one is given. As in Zenject:
// a created item is deactivated (OnCreated), Spawn activates it (OnSpawned), Despawn deactivates it and puts it back
// under its original parent (OnDespawned); despawning an item twice is an error.
using System.Collections.Generic;
using UnityEngine;

namespace Zenject
{
    public class MonoMemoryPool<TValue> where TValue : Component
    {
        private readonly Stack<TValue> inactive = new Stack<TValue>();
        private readonly Dictionary<TValue, Transform> originalParents = new Dictionary<TValue, Transform>();
        private DiContainer container;
        private Object prefab;
        private Transform parent;

        internal void Setup(DiContainer container, Object prefab, Transform parent, int initialSize)
        {
            this.container = container;
            this.prefab = prefab;
            this.parent = parent;
            for (int i = 0; i < initialSize; i++)
            {
                inactive.Push(Create());
            }
        }

        private TValue Create()
        {
            if (container == null || prefab == null)
            {
                throw new ZenjectException($"{GetType().Name} has no prefab to make items from");
            }
            var item = container.InstantiatePrefabForComponent<TValue>(prefab, parent);
            OnCreated(item);
            return item;
        }

        public TValue Spawn()
        {
            var item = inactive.Count > 0 ? inactive.Pop() : Create();
            OnSpawned(item);
            return item;
        }

        public void Despawn(TValue item)
        {
            if (inactive.Contains(item))
            {
                throw new ZenjectException($"Tried to return an item to pool {GetType().Name} twice");
            }
            OnDespawned(item);
            inactive.Push(item);
        }

        protected virtual void OnCreated(TValue item)
        {
            item.gameObject.SetActive(false);
            originalParents[item] = item.transform.parent;
        }

        protected virtual void OnSpawned(TValue item)
        {
            item.gameObject.SetActive(true);
        }

        protected virtual void OnDespawned(TValue item)
        {
            item.gameObject.SetActive(false);
            if (originalParents.TryGetValue(item, out var original) && item.transform.parent != original)
            {
                item.transform.SetParent(original, false);
            }
        }
    }

    public class MemoryPoolBinder<TItem, TPool> where TItem : Component where TPool : MonoMemoryPool<TItem>, new()
    {
        private Object prefab;
        private Transform parent;
        private string groupName;
        private int initialSize;
        private TPool pool;

        internal MemoryPoolBinder(DiContainer container)
        {
            container.AddProvider(typeof(TPool), () =>
            {
                if (pool == null)
                {
                    pool = new TPool();
                    if (parent == null && groupName != null)
                    {
                        parent = new GameObject(groupName).transform;
                    }
                    container.Inject(pool);
                    pool.Setup(container, prefab, parent, initialSize);
                }
                return pool;
            });
        }

        public MemoryPoolBinder<TItem, TPool> WithInitialSize(int size)
        {
            initialSize = size;
            return this;
        }

        public MemoryPoolBinder<TItem, TPool> FromComponentInNewPrefab(Object prefab)
        {
            this.prefab = prefab;
            return this;
        }

        public MemoryPoolBinder<TItem, TPool> UnderTransform(Transform parent)
        {
            this.parent = parent;
            return this;
        }

        public MemoryPoolBinder<TItem, TPool> UnderTransformGroup(string name)
        {
            groupName = name;
            return this;
        }
    }
}
