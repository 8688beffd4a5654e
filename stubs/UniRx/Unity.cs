// Stand-in for UniRx's Unity side (the library can't be had here): frame-driven Observable.Timer/Interval/EveryUpdate,
// AddTo(GameObject/Component) (disposed at the object's OnDestroy through a trigger component), UnityEvent.AsObservable,
// Button.OnClickAsObservable, ScrollRect.OnValueChangedAsObservable and UniRx.Triggers' ObservableEventTrigger.
// Timers advance by Time.deltaTime in the Update of a hidden DontDestroyOnLoad ticker object, re-created when it reads null
// (after Engine.Reset). An exception thrown by a timer's subscriber is logged and ends that timer, as UniRx's dispatcher does.
using System;
using System.Collections.Generic;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UniRx
{
    public static partial class Observable
    {
        public static IObservable<long> Timer(TimeSpan dueTime) => TimerCore(dueTime, null);

        public static IObservable<long> Timer(TimeSpan dueTime, TimeSpan period) => TimerCore(dueTime, period);

        public static IObservable<long> Interval(TimeSpan period) => Timer(period, period);

        private static IObservable<long> TimerCore(TimeSpan dueTime, TimeSpan? period)
        {
            return Create<long>(o =>
            {
                double elapsed = 0, due = dueTime.TotalSeconds;
                long count = 0;
                return FrameTicker.Add(() =>
                {
                    elapsed += Time.deltaTime;
                    while (elapsed >= due)
                    {
                        o.OnNext(count++);
                        if (period == null)
                        {
                            o.OnCompleted();
                            return false;
                        }
                        due += Math.Max(period.Value.TotalSeconds, 1e-6);
                    }
                    return true;
                });
            });
        }

        public static IObservable<long> EveryUpdate()
        {
            return Create<long>(o =>
            {
                long frame = 0;
                return FrameTicker.Add(() =>
                {
                    o.OnNext(frame++);
                    return true;
                });
            });
        }
    }

    // The hidden object whose Update runs the timers; each step returns false when it is done.
    internal sealed class FrameTicker : MonoBehaviour
    {
        private static FrameTicker instance;
        private readonly List<Entry> entries = new List<Entry>();

        private sealed class Entry
        {
            public Func<bool> Step;
            public bool Dead;
        }

        public static IDisposable Add(Func<bool> step)
        {
            if (instance == null)
            {
                var go = new GameObject("UniRx.FrameTicker");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<FrameTicker>();
            }
            var owner = instance;
            var entry = new Entry { Step = step };
            owner.entries.Add(entry);
            return Disposable.Create(() =>
            {
                entry.Dead = true;
                owner.entries.Remove(entry);
            });
        }

        private void Update()
        {
            foreach (var entry in entries.ToArray())
            {
                if (entry.Dead)
                {
                    continue;
                }
                bool keep;
                try
                {
                    keep = entry.Step();
                }
                catch (Exception e)
                {
                    keep = false;
                    Debug.LogException(e);
                }
                if (!keep)
                {
                    entry.Dead = true;
                    entries.Remove(entry);
                }
            }
        }
    }

    public static partial class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (gameObject == null)
            {
                disposable.Dispose();
                return disposable;
            }
            var trigger = gameObject.GetComponent<ObservableDestroyTrigger>();
            if (trigger == null)
            {
                trigger = gameObject.AddComponent<ObservableDestroyTrigger>();
            }
            // Unity never calls OnDestroy on an object that was never active, so on such an object
            // the subscription outlives it here. UniRx watches inactive objects and disposes once
            // they are destroyed.
            trigger.Add(disposable);
            return disposable;
        }

        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            if (component == null)
            {
                disposable.Dispose();
                return disposable;
            }
            return disposable.AddTo(component.gameObject);
        }
    }

    public static class UnityEventExtensions
    {
        public static IObservable<Unit> AsObservable(this UnityEvent unityEvent)
        {
            return Observable.Create<Unit>(o =>
            {
                UnityAction call = () => o.OnNext(Unit.Default);
                unityEvent.AddListener(call);
                return Disposable.Create(() => unityEvent.RemoveListener(call));
            });
        }

        public static IObservable<T> AsObservable<T>(this UnityEvent<T> unityEvent)
        {
            return Observable.Create<T>(o =>
            {
                UnityAction<T> call = x => o.OnNext(x);
                unityEvent.AddListener(call);
                return Disposable.Create(() => unityEvent.RemoveListener(call));
            });
        }
    }

    public static class UnityUIComponentExtensions
    {
        public static IObservable<Unit> OnClickAsObservable(this Button button) => button.onClick.AsObservable();

        public static IObservable<Vector2> OnValueChangedAsObservable(this ScrollRect scrollRect) => scrollRect.onValueChanged.AsObservable();
    }
}

namespace UniRx.Triggers
{
    // Added by AddTo(GameObject/Component): disposes what was added when its object is destroyed.
    public class ObservableDestroyTrigger : MonoBehaviour
    {
        [NonSerialized] private CompositeDisposable disposables;

        public void Add(IDisposable disposable) => (disposables ??= new CompositeDisposable()).Add(disposable);

        private void OnDestroy()
        {
            disposables?.Dispose();
        }
    }

    // Turns the pointer/drag events the event system delivers to this object into observables.
    public class ObservableEventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IDragHandler,
        IEndDragHandler
    {
        [NonSerialized] private Subject<PointerEventData> onPointerDown, onPointerUp, onPointerClick, onDrag, onEndDrag;

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData) => onPointerDown?.OnNext(eventData);
        void IPointerUpHandler.OnPointerUp(PointerEventData eventData) => onPointerUp?.OnNext(eventData);
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData) => onPointerClick?.OnNext(eventData);
        void IDragHandler.OnDrag(PointerEventData eventData) => onDrag?.OnNext(eventData);
        void IEndDragHandler.OnEndDrag(PointerEventData eventData) => onEndDrag?.OnNext(eventData);

        public IObservable<PointerEventData> OnPointerDownAsObservable() => onPointerDown ??= new Subject<PointerEventData>();
        public IObservable<PointerEventData> OnPointerUpAsObservable() => onPointerUp ??= new Subject<PointerEventData>();
        public IObservable<PointerEventData> OnPointerClickAsObservable() => onPointerClick ??= new Subject<PointerEventData>();
        public IObservable<PointerEventData> OnDragAsObservable() => onDrag ??= new Subject<PointerEventData>();
        public IObservable<PointerEventData> OnEndDragAsObservable() => onEndDrag ??= new Subject<PointerEventData>();

        private void OnDestroy()
        {
            onPointerDown?.OnCompleted();
            onPointerUp?.OnCompleted();
            onPointerClick?.OnCompleted();
            onDrag?.OnCompleted();
            onEndDrag?.OnCompleted();
        }
    }
}
