// Stand-in for LeanTween (the tweening library is not available here), with the game's two additions
// alphaGraphic and sizeMin. Tweens advance each engine frame by Time.deltaTime, driven by a hidden
// DontDestroyOnLoad runner object (re-created if it was destroyed); a tween whose GameObject is gone is dropped.
// cancel stops tweens without calling their completion callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class LeanTween
{
    private static readonly List<LTDescr> tweens = new List<LTDescr>();
    private static LeanTweenRunner runner;

    // Seconds of tween time run so far (sequences measure their steps against it).
    internal static float clock;

    /// <summary>
    /// The tween list has no size limit here, unlike LeanTween, whose fixed pool (maxTweens, 400
    /// unless changed through init) logs an error when every slot is taken.
    /// </summary>
    private static LTDescr Add(GameObject target, float time, Func<Action<float>> begin)
    {
        if (runner == null)
        {
            tweens.Clear();
            var go = new GameObject("~LeanTween");
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<LeanTweenRunner>();
        }
        var tween = new LTDescr(target, time, begin);
        tweens.Add(tween);
        return tween;
    }

    internal static void Remove(LTDescr tween)
    {
        tween.removed = true;
        tweens.Remove(tween);
    }

    internal static void Tick(float dt)
    {
        clock += dt;
        foreach (var tween in tweens.ToArray())
        {
            if (tween.removed)
                continue;
            if (tween.hasTarget && tween.target == null)
            {
                Remove(tween);
                continue;
            }
            if (!tween.Advance(dt))
                continue;
            Remove(tween);
            tween.Complete();
        }
    }

    /// <summary>
    /// Matching tweens are only removed, and this stub has no cancel(GameObject, bool
    /// callOnComplete) overload; in LeanTween that overload can run the completion callbacks of the
    /// tweens it cancels.
    /// </summary>
    public static void cancel(GameObject gameObject)
    {
        foreach (var tween in tweens.ToArray())
            if (ReferenceEquals(tween.target, gameObject) && !ReferenceEquals(gameObject, null))
                Remove(tween);
    }

    public static void cancel(RectTransform rect) => cancel(rect.gameObject);

    /// <summary>
    /// The id is matched directly, as ids here are never reused; LeanTween splits a uniqueId into
    /// pool slot and counter and cancels only when both match.
    /// </summary>
    public static void cancel(int uniqueId)
    {
        var tween = tweens.Find(t => t.id == uniqueId);
        if (tween != null)
            Remove(tween);
    }

    public static LTSeq sequence(bool initSequence = true) => new LTSeq();

    public static LTDescr delayedCall(float delayTime, Action callback) => Add(null, delayTime, null).setOnComplete(callback);
    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback) => Add(gameObject, delayTime, null).setOnComplete(callback);
    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action<object> callback) => Add(gameObject, delayTime, null).setOnComplete(callback);

    public static LTDescr value(GameObject gameObject, Action<float> callback, float from, float to, float time) =>
        Add(gameObject, time, () => f => callback(from + (to - from) * f));

    public static LTDescr value(GameObject gameObject, Action<Color> callback, Color from, Color to, float time) =>
        Add(gameObject, time, () => f => callback(from + (to - from) * f));

    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        LTDescr tween = null;
        tween = Add(gameObject, time, () => f => tween.onUpdate?.Invoke(from + (to - from) * f));
        return tween;
    }

    // Position (world, local, anchored).
    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        var t = gameObject.transform;
        return Add(gameObject, time, () => { var from = t.position; return f => t.position = from + (to - from) * f; });
    }

    public static LTDescr move(GameObject gameObject, Vector2 to, float time) =>
        move(gameObject, new Vector3(to.x, to.y, gameObject.transform.position.z), time);

    public static LTDescr moveX(GameObject gameObject, float to, float time)
    {
        var t = gameObject.transform;
        return Add(gameObject, time, () => { var from = t.position.x; return f => { var p = t.position; p.x = from + (to - from) * f; t.position = p; }; });
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        var t = gameObject.transform;
        return Add(gameObject, time, () => { var from = t.localPosition; return f => t.localPosition = from + (to - from) * f; });
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector2 to, float time) =>
        moveLocal(gameObject, new Vector3(to.x, to.y, gameObject.transform.localPosition.z), time);

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
    {
        var t = gameObject.transform;
        return Add(gameObject, time, () => { var from = t.localPosition.x; return f => { var p = t.localPosition; p.x = from + (to - from) * f; t.localPosition = p; }; });
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        var t = gameObject.transform;
        return Add(gameObject, time, () => { var from = t.localPosition.y; return f => { var p = t.localPosition; p.y = from + (to - from) * f; t.localPosition = p; }; });
    }

    public static LTDescr moveAnchored(RectTransform rect, Vector2 to, float time) =>
        Add(rect.gameObject, time, () => { var from = rect.anchoredPosition; return f => rect.anchoredPosition = from + (to - from) * f; });

    public static LTDescr moveAnchoredX(RectTransform rect, float to, float time) =>
        Add(rect.gameObject, time, () => { var from = rect.anchoredPosition.x; return f => rect.anchoredPosition = new Vector2(from + (to - from) * f, rect.anchoredPosition.y); });

    public static LTDescr moveAnchoredY(RectTransform rect, float to, float time) =>
        Add(rect.gameObject, time, () => { var from = rect.anchoredPosition.y; return f => rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, from + (to - from) * f); });

    // Scale and size.
    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        var t = gameObject.transform;
        return Add(gameObject, time, () => { var from = t.localScale; return f => t.localScale = from + (to - from) * f; });
    }

    public static LTDescr scale(RectTransform rect, Vector3 to, float time) => scale(rect.gameObject, to, time);

    public static LTDescr scaleX(GameObject gameObject, float to, float time)
    {
        var t = gameObject.transform;
        return Add(gameObject, time, () => { var from = t.localScale.x; return f => { var s = t.localScale; s.x = from + (to - from) * f; t.localScale = s; }; });
    }

    public static LTDescr scaleY(GameObject gameObject, float to, float time)
    {
        var t = gameObject.transform;
        return Add(gameObject, time, () => { var from = t.localScale.y; return f => { var s = t.localScale; s.y = from + (to - from) * f; t.localScale = s; }; });
    }

    public static LTDescr size(RectTransform rect, Vector2 to, float time) =>
        Add(rect.gameObject, time, () => { var from = rect.sizeDelta; return f => rect.sizeDelta = from + (to - from) * f; });

    public static LTDescr sizeMin(LayoutElement layout, Vector2 to, float time) =>
        Add(layout.gameObject, time, () =>
        {
            var from = new Vector2(layout.minWidth, layout.minHeight);
            return f => { layout.minWidth = from.x + (to.x - from.x) * f; layout.minHeight = from.y + (to.y - from.y) * f; };
        });

    // Rotation. Targets within one turn go the short way round; larger ones spin through the whole angle.
    public static LTDescr rotateZ(GameObject gameObject, float to, float time)
    {
        var t = gameObject.transform;
        return Add(gameObject, time, () =>
        {
            var from = t.rotation.eulerAngles;
            float end = Closest(from.z, to);
            return f => t.rotation = Quaternion.Euler(from.x, from.y, from.z + (end - from.z) * f);
        });
    }

    public static LTDescr rotate(GameObject gameObject, Vector3 to, float time)
    {
        var t = gameObject.transform;
        return Add(gameObject, time, () =>
        {
            var from = t.rotation.eulerAngles;
            var end = new Vector3(Closest(from.x, to.x), Closest(from.y, to.y), Closest(from.z, to.z));
            return f => t.rotation = Quaternion.Euler(from + (end - from) * f);
        });
    }

    internal static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time)
    {
        var t = gameObject.transform;
        return Add(gameObject, time, () =>
        {
            var from = t.localRotation.eulerAngles;
            var end = new Vector3(Closest(from.x, to.x), Closest(from.y, to.y), Closest(from.z, to.z));
            return f => t.localRotation = Quaternion.Euler(from + (end - from) * f);
        });
    }

    public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time)
    {
        var t = gameObject.transform;
        return Add(gameObject, time, () => { var from = t.rotation; return f => t.rotation = Quaternion.AngleAxis(add * f, axis) * from; });
    }

    public static LTDescr rotateAround(RectTransform rect, Vector3 axis, float add, float time) => rotateAround(rect.gameObject, axis, add, time);

    public static LTDescr rotateAroundLocal(GameObject gameObject, Vector3 axis, float add, float time)
    {
        var t = gameObject.transform;
        return Add(gameObject, time, () => { var from = t.localRotation; return f => t.localRotation = from * Quaternion.AngleAxis(add * f, axis); });
    }

    public static LTDescr rotateAroundLocal(RectTransform rect, Vector3 axis, float add, float time) => rotateAroundLocal(rect.gameObject, axis, add, time);

    private static float Closest(float from, float to)
    {
        if (Math.Abs(to) > 360f)
            return to;
        float best = to;
        foreach (var c in new[] { to - 360f, to + 360f })
            if (Math.Abs(c - from) < Math.Abs(best - from))
                best = c;
        return best;
    }

    // Alpha and colour.
    public static LTDescr alphaCanvas(CanvasGroup group, float to, float time) =>
        Add(group.gameObject, time, () => { var from = group.alpha; return f => group.alpha = from + (to - from) * f; });

    public static LTDescr alphaGraphic(Graphic graphic, float to, float time) =>
        Add(graphic.gameObject, time, () =>
        {
            var from = graphic.color.a;
            return f => { var c = graphic.color; c.a = from + (to - from) * f; graphic.color = c; };
        });

    // A GameObject's alpha is its SpriteRenderer's colour alpha (or its Graphic's, on UI objects).
    public static LTDescr alpha(GameObject gameObject, float to, float time)
    {
        var sprite = gameObject.GetComponent<SpriteRenderer>();
        if (sprite == null)
            return alphaGraphic(gameObject.GetComponent<Graphic>(), to, time);
        return Add(gameObject, time, () =>
        {
            var from = sprite.color.a;
            return f => { var c = sprite.color; c.a = from + (to - from) * f; sprite.color = c; };
        });
    }

    internal static LTDescr colorText(RectTransform rect, Color to, float time)
    {
        var text = rect.GetComponent<Text>();
        return Add(rect.gameObject, time, () => { var from = text.color; return f => text.color = from + (to - from) * f; });
    }

    private class LeanTweenRunner : MonoBehaviour
    {
        private void Update()
        {
            Tick(Time.deltaTime);
        }
    }
}

public static class LeanTweenExt
{
    public static LTDescr LeanMoveLocal(this GameObject gameObject, Vector3 to, float time) => LeanTween.moveLocal(gameObject, to, time);
    public static LTDescr LeanMoveLocal(this GameObject gameObject, Vector2 to, float time) => LeanTween.moveLocal(gameObject, to, time);
    public static LTDescr LeanScale(this GameObject gameObject, Vector3 to, float time) => LeanTween.scale(gameObject, to, time);
    public static LTDescr LeanRotateLocal(this GameObject gameObject, Vector3 to, float time) => LeanTween.rotateLocal(gameObject, to, time);
    public static LTDescr LeanColorText(this RectTransform rect, Color to, float time) => LeanTween.colorText(rect, to, time);
}
