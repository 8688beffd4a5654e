// Stand-in for Zenject's container (the library can't be had here): [Inject], DiContainer with the binding calls an
// installer needs (Bind<T>(), BindInstance, BindInterfacesTo/BindInterfacesAndSelfTo, To<U>(), FromInstance, FromMethod,
// FromComponentInHierarchy, AsSingle/AsCached/AsTransient, BindMemoryPool (see MemoryPool.cs)), Resolve, Inject and
// prefab instantiation. Written from the
// callers and Zenject's documented behaviour: Inject calls the [Inject] methods of the class and of its bases (bases
// first) with resolved arguments; a contract with no binding, or with more than one, cannot be resolved; AsSingle gives
// one instance per concrete type; FromMethod calls its method and FromComponentInHierarchy looks the component up among
// the scene's objects (inactive ones too) when resolved; a prefab is cloned inactive, every MonoBehaviour of the clone is injected, then the
// clone is activated (so [Inject] runs before Awake).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Constructor)]
    public class InjectAttribute : Attribute
    {
    }

    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message) { }
    }

    public class DiContainer
    {
        private readonly Dictionary<Type, List<Func<object>>> providers = new Dictionary<Type, List<Func<object>>>();
        internal readonly Dictionary<Type, object> singles = new Dictionary<Type, object>();

        public DiContainer()
        {
            BindInstance(this);
        }

        internal void AddProvider(Type contract, Func<object> provider)
        {
            if (!providers.TryGetValue(contract, out var list))
            {
                providers[contract] = list = new List<Func<object>>();
            }
            list.Add(provider);
        }

        public ConcreteBinder Bind<TContract>() => new ConcreteBinder(this, new[] { typeof(TContract) }, typeof(TContract));

        public ConcreteBinder BindInstance<T>(T instance) => Bind<T>().FromInstance(instance);

        public ConcreteBinder BindInterfacesTo<T>() => new ConcreteBinder(this, typeof(T).GetInterfaces(), typeof(T));

        public ConcreteBinder BindInterfacesAndSelfTo<T>()
        {
            return new ConcreteBinder(this, typeof(T).GetInterfaces().Append(typeof(T)).ToArray(), typeof(T));
        }

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public object Resolve(Type contract)
        {
            if (!providers.TryGetValue(contract, out var list) || list.Count == 0)
            {
                throw new ZenjectException($"Unable to resolve '{contract}': no binding");
            }
            if (list.Count > 1)
            {
                throw new ZenjectException($"Unable to resolve '{contract}': {list.Count} bindings match");
            }
            return list[0]();
        }

        public void Inject(object injectable)
        {
            var chain = new List<Type>();
            for (var type = injectable.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                chain.Insert(0, type);
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (var type in chain)
            {
                foreach (var method in type.GetMethods(flags))
                {
                    if (method.IsDefined(typeof(InjectAttribute), false))
                    {
                        var args = method.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
                        try
                        {
                            method.Invoke(injectable, args);
                        }
                        catch (TargetInvocationException e) when (e.InnerException != null)
                        {
                            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                        }
                    }
                }
            }
        }

        // Builds a plain class through its longest public constructor, then injects it.
        public object Instantiate(Type concrete)
        {
            var ctor = concrete.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                ?? throw new ZenjectException($"'{concrete}' has no public constructor");
            var instance = ctor.Invoke(ctor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
            Inject(instance);
            return instance;
        }

        public T Instantiate<T>() => (T)Instantiate(typeof(T));

        public GameObject InstantiatePrefab(Object prefab) => InstantiatePrefab(prefab, null);

        public GameObject InstantiatePrefab(Object prefab, Transform parentTransform)
        {
            var source = prefab as GameObject ?? (prefab as Component)?.gameObject
                ?? throw new ZenjectException($"'{prefab}' is not a prefab");
            bool wasActive = source.activeSelf;
            source.SetActive(false);
            GameObject clone;
            try
            {
                clone = parentTransform != null ? Object.Instantiate(source, parentTransform) : Object.Instantiate(source);
            }
            finally
            {
                if (wasActive) source.SetActive(true);
            }
            foreach (var behaviour in clone.GetComponentsInChildren<MonoBehaviour>(true))
            {
                Inject(behaviour);
            }
            clone.SetActive(wasActive);
            return clone;
        }

        public T InstantiatePrefabForComponent<T>(Object prefab) => InstantiatePrefabForComponent<T>(prefab, null);

        public T InstantiatePrefabForComponent<T>(Object prefab, Transform parentTransform)
        {
            return InstantiatePrefab(prefab, parentTransform).GetComponentInChildren<T>(true);
        }

        public MemoryPoolBinder<TItem, TPool> BindMemoryPool<TItem, TPool>() where TItem : Component where TPool : MonoMemoryPool<TItem>, new()
        {
            return new MemoryPoolBinder<TItem, TPool>(this);
        }
    }

    // One binding: the contracts it answers, the concrete type, where the object comes from and its scope (read when
    // resolved, so the calls may come in any order). Without a scope an instance binding gives its instance and a type
    // binding a new object on every resolve, as in Zenject.
    public class ConcreteBinder
    {
        private readonly DiContainer container;
        private Type concrete;
        private object instance;
        private bool hasInstance;
        private Func<object> method;
        private bool single;
        private bool cached;
        private object cachedValue;

        internal ConcreteBinder(DiContainer container, Type[] contracts, Type concrete)
        {
            this.container = container;
            this.concrete = concrete;
            foreach (var contract in contracts)
            {
                container.AddProvider(contract, Provide);
            }
        }

        private object Provide()
        {
            if (hasInstance)
            {
                return instance;
            }
            if (single)
            {
                if (!container.singles.TryGetValue(concrete, out var value))
                {
                    container.singles[concrete] = value = Make();
                }
                return value;
            }
            if (cached)
            {
                return cachedValue ??= Make();
            }
            return Make();
        }

        private object Make() => method != null ? method() : container.Instantiate(concrete);

        public ConcreteBinder To<TConcrete>()
        {
            concrete = typeof(TConcrete);
            return this;
        }

        public ConcreteBinder FromInstance(object instance)
        {
            this.instance = instance;
            hasInstance = true;
            return this;
        }

        public ConcreteBinder FromMethod<T>(Func<T> method)
        {
            this.method = () => method();
            return this;
        }

        public ConcreteBinder FromComponentInHierarchy()
        {
            method = () => Object.FindObjectsOfType<Component>(true).FirstOrDefault(c => concrete.IsInstanceOfType(c))
                ?? throw new ZenjectException($"Unable to find a component of type '{concrete}' in the scene");
            return this;
        }

        public ConcreteBinder AsSingle()
        {
            single = true;
            return this;
        }

        public ConcreteBinder AsCached()
        {
            cached = true;
            return this;
        }

        public ConcreteBinder AsTransient()
        {
            single = cached = false;
            return this;
        }
    }
}
