// Stand-in for UniRx's core types (the library can't be had here): Unit, Pair, Subject, ReactiveProperty (+ typed forms),
// CompositeDisposable and Disposable. Written from the callers and UniRx's documented behaviour: OnNext is synchronous in
// subscription order; a ReactiveProperty pushes its current value on Subscribe and notifies only when the value changes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UniRx
{
    [Serializable]
    public struct Unit : IEquatable<Unit>
    {
        public static Unit Default => default;
        public bool Equals(Unit other) => true;
        public override bool Equals(object obj) => obj is Unit;
        public override int GetHashCode() => 0;
        public override string ToString() => "()";
    }

    public struct Pair<T>
    {
        public Pair(T previous, T current)
        {
            Previous = previous;
            Current = current;
        }

        public T Previous { get; }
        public T Current { get; }
        public override string ToString() => $"({Previous}, {Current})";
    }

    public class Subject<T> : IObservable<T>, IObserver<T>, IDisposable
    {
        private readonly List<IObserver<T>> observers = new List<IObserver<T>>();
        private bool stopped;
        private Exception error;

        public bool HasObservers => observers.Count > 0;

        public void OnNext(T value)
        {
            if (stopped)
            {
                return;
            }
            foreach (var observer in observers.ToArray())
            {
                observer.OnNext(value);
            }
        }

        public void OnError(Exception exception)
        {
            if (stopped)
            {
                return;
            }
            stopped = true;
            error = exception;
            var all = observers.ToArray();
            observers.Clear();
            foreach (var observer in all)
            {
                observer.OnError(exception);
            }
        }

        public void OnCompleted()
        {
            if (stopped)
            {
                return;
            }
            stopped = true;
            var all = observers.ToArray();
            observers.Clear();
            foreach (var observer in all)
            {
                observer.OnCompleted();
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (stopped)
            {
                if (error != null) observer.OnError(error); else observer.OnCompleted();
                return Disposable.Empty;
            }
            observers.Add(observer);
            return Disposable.Create(() => observers.Remove(observer));
        }

        /// <summary>
        /// Dispose leaves the subject stopped with no error recorded. A later Subscribe here just
        /// completes its observer, and a later OnNext is ignored; UniRx's Subject instead throws
        /// ObjectDisposedException from both once it is disposed.
        /// </summary>
        public void Dispose()
        {
            stopped = true;
            observers.Clear();
        }
    }

    public interface IReadOnlyReactiveProperty<T> : IObservable<T>
    {
        T Value { get; }
    }

    public interface IReactiveProperty<T> : IReadOnlyReactiveProperty<T>
    {
        new T Value { get; set; }
    }

    [Serializable]
    public class ReactiveProperty<T> : IReactiveProperty<T>, IDisposable
    {
        [UnityEngine.SerializeField] private T value;
        [NonSerialized] private List<IObserver<T>> list;
        [NonSerialized] private bool disposed;

        private List<IObserver<T>> observers => list ??= new List<IObserver<T>>();

        public ReactiveProperty()
        {
        }

        public ReactiveProperty(T initialValue)
        {
            value = initialValue;
        }

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value))
                {
                    return;
                }
                this.value = value;
                if (disposed)
                {
                    return;
                }
                foreach (var observer in observers.ToArray())
                {
                    observer.OnNext(value);
                }
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (disposed)
            {
                observer.OnCompleted();
                return Disposable.Empty;
            }
            observers.Add(observer);
            observer.OnNext(value);
            return Disposable.Create(() => observers.Remove(observer));
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            var all = observers.ToArray();
            observers.Clear();
            foreach (var observer in all)
            {
                observer.OnCompleted();
            }
        }

        public override string ToString() => value == null ? "(null)" : value.ToString();
    }

    [Serializable]
    public class IntReactiveProperty : ReactiveProperty<int>
    {
        public IntReactiveProperty() { }
        public IntReactiveProperty(int initialValue) : base(initialValue) { }
    }

    [Serializable]
    public class FloatReactiveProperty : ReactiveProperty<float>
    {
        public FloatReactiveProperty() { }
        public FloatReactiveProperty(float initialValue) : base(initialValue) { }
    }

    [Serializable]
    public class BoolReactiveProperty : ReactiveProperty<bool>
    {
        public BoolReactiveProperty() { }
        public BoolReactiveProperty(bool initialValue) : base(initialValue) { }
    }

    // Clear disposes the members and stays usable; after Dispose every later Add is disposed at once.
    public class CompositeDisposable : IDisposable, IEnumerable<IDisposable>
    {
        private readonly List<IDisposable> items = new List<IDisposable>();

        public bool IsDisposed { get; private set; }
        public int Count => items.Count;

        public void Add(IDisposable item)
        {
            if (IsDisposed)
            {
                item.Dispose();
                return;
            }
            items.Add(item);
        }

        public bool Remove(IDisposable item)
        {
            if (!items.Remove(item))
            {
                return false;
            }
            item.Dispose();
            return true;
        }

        public void Clear()
        {
            var all = items.ToArray();
            items.Clear();
            foreach (var item in all)
            {
                item.Dispose();
            }
        }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            Clear();
        }

        public IEnumerator<IDisposable> GetEnumerator() => new List<IDisposable>(items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class Disposable
    {
        public static readonly IDisposable Empty = new ActionDisposable(null);

        public static IDisposable Create(Action dispose) => new ActionDisposable(dispose);

        private sealed class ActionDisposable : IDisposable
        {
            private Action dispose;

            public ActionDisposable(Action dispose)
            {
                this.dispose = dispose;
            }

            public void Dispose()
            {
                var call = dispose;
                dispose = null;
                call?.Invoke();
            }
        }
    }
}
