// Stand-in for UniRx's operators and extensions (the library can't be had here): Subscribe (ObservableExtensions),
// AddTo (DisposableExtensions) and the operators the game uses (Where, Select, Merge, Pairwise, Skip, AsObservable).
// Errors behave as in UniRx: a throwing predicate/selector sends OnError down and ends the chain; Subscribe without an
// onError rethrows it; an exception thrown by an onNext goes back to whoever called OnNext. A disposed subscription
// receives nothing more.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

namespace UniRx
{
    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            return Observable.Attach(source, new Observer<T>(onNext, null, null));
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError)
        {
            return Observable.Attach(source, new Observer<T>(onNext, onError, null));
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted)
        {
            return Observable.Attach(source, new Observer<T>(onNext, null, onCompleted));
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            return Observable.Attach(source, new Observer<T>(onNext, onError, onCompleted));
        }
    }

    public static partial class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, CompositeDisposable container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }
    }

    internal sealed class Observer<T> : IObserver<T>
    {
        private readonly Action<T> onNext;
        private readonly Action<Exception> onError;
        private readonly Action onCompleted;

        public Observer(Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            this.onNext = onNext;
            this.onError = onError;
            this.onCompleted = onCompleted;
        }

        public void OnNext(T value) => onNext?.Invoke(value);
        public void OnCompleted() => onCompleted?.Invoke();

        public void OnError(Exception error)
        {
            if (onError == null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
            onError(error);
        }
    }

    // Sits between a source and its observer: stops forwarding once disposed, completed or failed, and then lets go of
    // the source's subscription.
    internal sealed class Link<T> : IObserver<T>, IDisposable
    {
        private readonly IObserver<T> target;
        private IDisposable upstream;
        private bool stopped;

        public Link(IObserver<T> target)
        {
            this.target = target;
        }

        public void SetUpstream(IDisposable subscription)
        {
            if (stopped) subscription.Dispose(); else upstream = subscription;
        }

        public void OnNext(T value)
        {
            if (!stopped) target.OnNext(value);
        }

        public void OnError(Exception error)
        {
            if (stopped) return;
            Dispose();
            target.OnError(error);
        }

        public void OnCompleted()
        {
            if (stopped) return;
            Dispose();
            target.OnCompleted();
        }

        public void Dispose()
        {
            stopped = true;
            var subscription = upstream;
            upstream = null;
            subscription?.Dispose();
        }
    }

    internal sealed class AnonymousObservable<T> : IObservable<T>
    {
        private readonly Func<IObserver<T>, IDisposable> subscribe;

        public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe)
        {
            this.subscribe = subscribe;
        }

        public IDisposable Subscribe(IObserver<T> observer) => Observable.Attach(this, observer, subscribe);
    }

    public static partial class Observable
    {
        internal static IDisposable Attach<T>(IObservable<T> source, IObserver<T> observer, Func<IObserver<T>, IDisposable> subscribe = null)
        {
            var link = new Link<T>(observer);
            link.SetUpstream(subscribe != null ? subscribe(link) : source.Subscribe(link));
            return link;
        }

        internal static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => new AnonymousObservable<T>(subscribe);

        // Runs a user function; a throw goes to the observer as OnError.
        private static bool Try<TIn, TOut>(IObserver<TOut> observer, Func<TIn, TOut> f, TIn x, out TOut result)
        {
            try
            {
                result = f(x);
                return true;
            }
            catch (Exception e)
            {
                result = default;
                observer.OnError(e);
                return false;
            }
        }

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return Create<T>(o => source.Subscribe(new Observer<T>(x =>
            {
                bool pass = false;
                try
                {
                    pass = predicate(x);
                }
                catch (Exception e)
                {
                    o.OnError(e);
                    return;
                }
                if (pass) o.OnNext(x);
            }, o.OnError, o.OnCompleted)));
        }

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, int, bool> predicate)
        {
            return Create<T>(o =>
            {
                int index = 0;
                return source.Where(x => predicate(x, index++)).Subscribe(o);
            });
        }

        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector)
        {
            return Create<TR>(o => source.Subscribe(new Observer<T>(x =>
            {
                if (Try(o, selector, x, out var result)) o.OnNext(result);
            }, o.OnError, o.OnCompleted)));
        }

        /// <summary>
        /// A negative count is not checked in this stub, so every value passes through, whereas
        /// UniRx's Skip throws ArgumentOutOfRangeException for a negative count.
        /// </summary>
        public static IObservable<T> Skip<T>(this IObservable<T> source, int count)
        {
            return Create<T>(o =>
            {
                int left = count;
                return source.Subscribe(new Observer<T>(x =>
                {
                    if (left > 0) left--; else o.OnNext(x);
                }, o.OnError, o.OnCompleted));
            });
        }

        public static IObservable<Pair<T>> Pairwise<T>(this IObservable<T> source)
        {
            return Create<Pair<T>>(o =>
            {
                bool hasPrevious = false;
                T previous = default;
                return source.Subscribe(new Observer<T>(x =>
                {
                    var pair = new Pair<T>(previous, x);
                    bool send = hasPrevious;
                    previous = x;
                    hasPrevious = true;
                    if (send) o.OnNext(pair);
                }, o.OnError, o.OnCompleted));
            });
        }

        public static IObservable<T> AsObservable<T>(this IObservable<T> source) => Create<T>(source.Subscribe);

        public static IObservable<T> Merge<T>(params IObservable<T>[] sources) => Merge((IEnumerable<IObservable<T>>)sources);

        public static IObservable<T> Merge<T>(this IObservable<T> first, params IObservable<T>[] others)
        {
            var all = new List<IObservable<T>> { first };
            all.AddRange(others);
            return Merge(all);
        }

        public static IObservable<T> Merge<T>(this IEnumerable<IObservable<T>> sources)
        {
            return Create<T>(o =>
            {
                var list = new List<IObservable<T>>(sources);
                var subscriptions = new CompositeDisposable();
                int running = list.Count;
                foreach (var source in list)
                {
                    subscriptions.Add(source.Subscribe(new Observer<T>(o.OnNext, o.OnError, () =>
                    {
                        if (--running == 0) o.OnCompleted();
                    })));
                }
                if (list.Count == 0) o.OnCompleted();
                return subscriptions;
            });
        }
    }
}
