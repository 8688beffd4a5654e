// Stand-in for Unity's UnityEngine.Events (the engine can't be had here): UnityAction delegates and UnityEvent,
// which keeps its runtime listeners and calls them for real on Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> listeners;

        protected void Add(Delegate call)
        {
            if (call != null)
            {
                (listeners ??= new List<Delegate>()).Add(call);
            }
        }

        protected void Remove(Delegate call)
        {
            listeners?.RemoveAll(d => d.Equals(call));
        }

        // A copy, so listeners may add or remove listeners while being called.
        protected Delegate[] Calls()
        {
            return listeners == null ? Array.Empty<Delegate>() : listeners.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            foreach (var call in Calls())
            {
                ((UnityAction)call)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (var call in Calls())
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }
}
