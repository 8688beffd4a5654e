// Stand-in for Unity's UnityEngine.Transform and RectTransform (the engine can't be had here): the parent/children
// tree in sibling order, and local position/rotation/scale from which the world values are computed through the
// parents. A RectTransform keeps anchors, pivot, anchoredPosition and sizeDelta; its rect and local position follow
// from them and from the parent's rect, as in Unity's layout model.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentT;
        internal List<Transform> children = new List<Transform>();
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;

        public Vector3 localPosition
        {
            get => GetLocal();
            set => SetLocal(value);
        }

        internal virtual Vector3 GetLocal() => lp;
        internal virtual void SetLocal(Vector3 v) => lp = v;

        public Quaternion localRotation
        {
            get => lr;
            set => lr = value;
        }

        public Vector3 localScale
        {
            get => ls;
            set => ls = value;
        }

        public Vector3 localEulerAngles
        {
            get => lr.eulerAngles;
            set => lr = Quaternion.Euler(value);
        }

        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.TransformPoint(localPosition);
            set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentT == null ? lr : parentT.rotation * lr;
            set => lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale => parentT == null ? ls : Mul(parentT.lossyScale, ls);

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = localPosition + lr * Mul(ls, p);
            return parentT == null ? v : parentT.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = parentT == null ? p : parentT.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(lr) * (v - localPosition), ls);
        }

        private static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        private static Vector3 Div(Vector3 a, Vector3 b)
            => new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);

        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            position += relativeTo == Space.World ? translation : rotation * translation;
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) lr = lr * q;
            else rotation = q * rotation;
        }

        public Transform parent
        {
            get => parentT;
            set => SetParent(value);
        }

        public Transform root
        {
            get
            {
                var t = this;
                while (t.parentT != null) t = t.parentT;
                return t;
            }
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place here; in Unity a root's sibling index orders it
            // among the scene's root objects.
            if (parentT == null) return;
            var list = parentT.children;
            list.Remove(this);
            list.Insert(Math.Clamp(index, 0, list.Count), this);
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentT)) return;
            for (var t = p; t != null; t = t.parentT)
            {
                if (t == this)
                {
                    Debug.LogError("Cannot make a transform a child of itself or of its children.");
                    return;
                }
            }
            var wp = position;
            var wr = rotation;
            var wsc = lossyScale;
            bool was = gameObject.Live;
            bool kept = root.gameObject.keep;
            Link(p, -1);
            if (p == null) gameObject.keep = kept;
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                localScale = p == null ? wsc : Div(wsc, p.lossyScale);
            }
            if (gameObject.Live != was) Engine.Propagate(gameObject, !was);
        }

        internal void Link(Transform p, int index)
        {
            parentT?.children.Remove(this);
            parentT = p;
            if (p != null) p.children.Insert(index < 0 ? p.children.Count : index, this);
        }

        internal virtual void CopyFrom(Transform t)
        {
            lp = t.lp;
            lr = t.lr;
            ls = t.ls;
        }

        internal void TakeOver(Transform old)
        {
            var p = old.parentT;
            if (p != null) Link(p, p.children.IndexOf(old));
            old.Link(null, -1);
            children = old.children;
            old.children = new List<Transform>();
            foreach (var c in children) c.parentT = this;
            CopyFrom(old);
            old.destroyed = true;
        }
    }

    public sealed class RectTransform : Transform
    {
        private Vector2 min = new Vector2(0.5f, 0.5f), max = new Vector2(0.5f, 0.5f), pos, size = new Vector2(100f, 100f);
        private Vector2 piv = new Vector2(0.5f, 0.5f);
        private float z;

        public Vector2 anchorMin { get => min; set => min = value; }
        public Vector2 anchorMax { get => max; set => max = value; }
        public Vector2 anchoredPosition { get => pos; set => pos = value; }
        public Vector2 sizeDelta { get => size; set => size = value; }
        public Vector2 pivot { get => piv; set => piv = value; }

        public Vector2 offsetMin
        {
            get => pos - size * piv;
            set
            {
                var d = value - offsetMin;
                size -= d;
                pos += d * (Vector2.one - piv);
            }
        }

        public Vector2 offsetMax
        {
            get => pos + size * (Vector2.one - piv);
            set
            {
                var d = value - offsetMax;
                size += d;
                pos += d * piv;
            }
        }

        private Rect ParentRect => parentT is RectTransform p ? p.rect : default;

        public Rect rect
        {
            get
            {
                var s = ParentRect.size * (max - min) + size;
                return new Rect(-piv.x * s.x, -piv.y * s.y, s.x, s.y);
            }
        }

        private Vector2 Reference()
        {
            var pr = ParentRect;
            return pr.position + pr.size * (min + (max - min) * piv);
        }

        internal override Vector3 GetLocal()
        {
            var r = Reference() + pos;
            return new Vector3(r.x, r.y, z);
        }

        internal override void SetLocal(Vector3 v)
        {
            pos = new Vector2(v.x, v.y) - Reference();
            z = v.z;
        }

        internal override void CopyFrom(Transform t)
        {
            base.CopyFrom(t);
            if (t is RectTransform r)
            {
                min = r.min; max = r.max; pos = r.pos; size = r.size; piv = r.piv; z = r.z;
            }
            else SetLocal(t.lp);
        }

        /// <summary>
        /// The array is not checked here, so a null array or one with fewer than four slots throws;
        /// Unity instead logs an error and returns without writing any corners.
        /// </summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }
    }
}
