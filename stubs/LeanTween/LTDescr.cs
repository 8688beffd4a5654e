// Stand-in for LeanTween's LTDescr, LeanTweenType and LTSeq (the tweening library is not available here):
// a tween holds its target, delay and duration; when the delay is over it reads its start value, then each frame
// sets the eased value on the target, ends exactly on the end value and calls its completion callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only part of LeanTween's easing list exists here. Members such as easeInCubic, easeInSine,
/// easeInOutBack, the bounce and elastic eases, punch and the loop types are absent.
/// </summary>
public enum LeanTweenType
{
    linear, easeInQuad, easeOutQuad, easeInOutQuad, easeOutCubic, easeInOutCubic, easeInQuart, easeOutQuart,
    easeInOutQuart, easeInOutQuint, easeOutSine, easeInOutSine, easeInExpo, easeOutExpo, easeOutCirc,
    easeInBack, easeOutBack, easeSpring
}

public class LTDescr
{
    private static int lastId;

    public readonly int id;
    /// <summary>
    /// uniqueId is just the sequential id here. In LeanTween it packs a reuse counter into the
    /// upper 16 bits beside the pool slot, so a uniqueId kept after its tween ends does not match a
    /// later tween in that slot.
    /// </summary>
    public int uniqueId => id;

    internal readonly GameObject target;
    internal readonly bool hasTarget;
    internal float delay;
    internal readonly float time;
    internal float elapsed;
    internal bool removed;
    private Func<Action<float>> begin;
    private Action<float> step;
    private Func<float, float> ease = Linear;
    private Action onComplete;
    private Action<object> onCompleteObject;
    internal Action<float> onUpdate;

    internal LTDescr(GameObject target, float time, Func<Action<float>> begin)
    {
        id = ++lastId;
        this.target = target;
        hasTarget = !ReferenceEquals(target, null);
        this.time = time;
        this.begin = begin;
    }

    // Advances by dt; returns true when the tween has ended (its end value set).
    internal bool Advance(float dt)
    {
        elapsed += dt;
        if (elapsed < delay)
            return false;
        if (step == null)
            step = begin?.Invoke() ?? (f => { });
        bool done = elapsed >= delay + time;
        float ratio = done || time <= 0f ? 1f : (elapsed - delay) / time;
        step(done ? 1f : ease(ratio));
        return done;
    }

    internal void Complete()
    {
        onComplete?.Invoke();
        // onCompleteObject always receives null here, since this stub has no setOnCompleteParam;
        // LeanTween passes the parameter given to that setter.
        onCompleteObject?.Invoke(null);
    }

    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
    internal LTDescr SetOnCompleteObject(Action<object> onComplete) { onCompleteObject = onComplete; return this; }
    public LTDescr setOnUpdate(Action<float> onUpdate) { this.onUpdate = onUpdate; return this; }
    public LTDescr setDelay(float delay) { this.delay = delay; return this; }

    public LTDescr setEase(LeanTweenType type)
    {
        switch (type)
        {
            case LeanTweenType.easeInQuad: ease = t => t * t; break;
            case LeanTweenType.easeOutQuad: ease = t => 1f - (1f - t) * (1f - t); break;
            case LeanTweenType.easeInOutQuad: ease = t => InOut(t, 2); break;
            case LeanTweenType.easeOutCubic: ease = t => 1f - Pow(1f - t, 3); break;
            case LeanTweenType.easeInOutCubic: ease = t => InOut(t, 3); break;
            case LeanTweenType.easeInQuart: ease = t => Pow(t, 4); break;
            case LeanTweenType.easeOutQuart: ease = t => 1f - Pow(1f - t, 4); break;
            case LeanTweenType.easeInOutQuart: ease = t => InOut(t, 4); break;
            case LeanTweenType.easeInOutQuint: ease = t => InOut(t, 5); break;
            case LeanTweenType.easeOutSine: ease = t => (float)Math.Sin(t * Math.PI / 2); break;
            case LeanTweenType.easeInOutSine: ease = t => (float)(1 - Math.Cos(Math.PI * t)) / 2f; break;
            case LeanTweenType.easeInExpo: ease = t => t <= 0f ? 0f : (float)Math.Pow(2, 10 * t - 10); break;
            case LeanTweenType.easeOutExpo: ease = t => t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t); break;
            case LeanTweenType.easeOutCirc: ease = t => (float)Math.Sqrt(1 - (t - 1) * (t - 1)); break;
            case LeanTweenType.easeInBack: ease = t => 2.70158f * t * t * t - 1.70158f * t * t; break;
            case LeanTweenType.easeOutBack: ease = t => 1f + 2.70158f * Pow(t - 1f, 3) + 1.70158f * Pow(t - 1f, 2); break;
            // A damped overshoot that settles on 1.
            case LeanTweenType.easeSpring:
                ease = t => ((float)Math.Sin(t * Math.PI * (0.2f + 2.5f * t * t * t)) * (float)Math.Pow(1f - t, 2.2f) + t) * (1f + 1.2f * (1f - t));
                break;
            default: ease = Linear; break;
        }
        return this;
    }

    public LTDescr setEaseInQuad() => setEase(LeanTweenType.easeInQuad);
    public LTDescr setEaseOutQuad() => setEase(LeanTweenType.easeOutQuad);
    public LTDescr setEaseInOutQuad() => setEase(LeanTweenType.easeInOutQuad);
    public LTDescr setEaseOutCubic() => setEase(LeanTweenType.easeOutCubic);
    public LTDescr setEaseInOutCubic() => setEase(LeanTweenType.easeInOutCubic);
    public LTDescr setEaseInQuart() => setEase(LeanTweenType.easeInQuart);
    public LTDescr setEaseOutQuart() => setEase(LeanTweenType.easeOutQuart);
    public LTDescr setEaseInOutQuart() => setEase(LeanTweenType.easeInOutQuart);
    public LTDescr setEaseInOutQuint() => setEase(LeanTweenType.easeInOutQuint);
    public LTDescr setEaseOutSine() => setEase(LeanTweenType.easeOutSine);
    public LTDescr setEaseInOutSine() => setEase(LeanTweenType.easeInOutSine);
    public LTDescr setEaseInExpo() => setEase(LeanTweenType.easeInExpo);
    public LTDescr setEaseOutExpo() => setEase(LeanTweenType.easeOutExpo);
    public LTDescr setEaseOutCirc() => setEase(LeanTweenType.easeOutCirc);
    public LTDescr setEaseOutBack() => setEase(LeanTweenType.easeOutBack);
    public LTDescr setEaseSpring() => setEase(LeanTweenType.easeSpring);

    private static float Linear(float t) => t;
    private static float Pow(float t, int n) => (float)Math.Pow(t, n);
    private static float InOut(float t, int n) => t < 0.5f ? Pow(2f, n - 1) * Pow(t, n) : 1f - Pow(-2f * t + 2f, n) / 2f;
}

// Takes `_ => ...` callbacks. An extension, not an overload, so that `delegate { ... }` (which fits both delegate types)
// binds to setOnComplete(Action) without ambiguity, as it did in the game's build.
public static class LTDescrCompleteExt
{
    public static LTDescr setOnComplete(this LTDescr tween, Action<object> onComplete) => tween.SetOnCompleteObject(onComplete);
}

// A sequence: each appended step (tween, pause, callback) starts when the previous one ends.
public class LTSeq
{
    private readonly List<LTDescr> steps = new List<LTDescr>();
    private float started;
    private float total;

    public LTSeq()
    {
        started = LeanTween.clock;
    }

    // Seconds from now until the steps appended so far are over.
    private float Wait()
    {
        float now = LeanTween.clock - started;
        if (total < now)
            total = now;
        return total - now;
    }

    public LTSeq append(LTDescr tween)
    {
        float wait = Wait();
        total += tween.delay + tween.time;
        tween.delay += wait;
        steps.Add(tween);
        return this;
    }

    public LTSeq append(float delay)
    {
        Wait();
        total += delay;
        return this;
    }

    public LTSeq append(Action callback) => append(LeanTween.delayedCall(0f, callback));

    public LTSeq append(GameObject gameObject, Action callback) => append(LeanTween.delayedCall(gameObject, 0f, callback));

    public LTSeq reset()
    {
        foreach (var step in steps)
            LeanTween.Remove(step);
        steps.Clear();
        started = LeanTween.clock;
        total = 0f;
        return this;
    }
}
