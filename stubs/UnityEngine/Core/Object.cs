// Stand-in for Unity's UnityEngine.Object (the engine can't be had here): the base of everything the engine owns.
// A destroyed object compares equal to null (and is false as a bool); Destroy is carried out at the end of the frame.
// Instantiate clones a GameObject tree and copies the serialized fields of its components the way Unity's serializer
// sees them (public or [SerializeField], not [NonSerialized]/readonly, of a serializable type); references to objects
// inside the cloned tree are pointed at their clones, [Serializable] class values are copied, others kept.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string objectName = "";

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        public override string ToString() => destroyed ? "null" : $"{name} ({GetType().FullName})";

        private static bool Dead(Object o) => (object)o == null || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b)) return true;
            if ((object)a == null) return b.destroyed;
            if ((object)b == null) return a.destroyed;
            return false;
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!Dead(obj)) Engine.DestroyLater(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!Dead(obj)) Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (Dead(go)) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.keep = true;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => Find(type, false).FirstOrDefault();
        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object => Find(typeof(T), includeInactive).Cast<T>().ToArray();

        private static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            foreach (var go in Engine.objects.ToArray())
            {
                if (go.destroyed || !(includeInactive ? !go.transform.root.gameObject.asset : go.Live)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.comps.ToArray())
                {
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
                }
            }
        }

        /// <summary>
        /// Unity's Instantiate overloads that take a position and rotation are not offered here.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, true);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
            => (T)Clone(original, parent, instantiateInWorldSpace);
        public static Object Instantiate(Object original) => Clone(original, null, true);

        private static Object Clone(Object original, Transform parent, bool worldSpace)
        {
            if (Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)New(original.GetType());
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject) Engine.Wake(copy);
                return copy;
            }
            var root = CloneTree(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component c && !(c is Transform))
                {
                    CopyFields(c, pair.Value, map, 0);
                    if (c is Behaviour b) ((Behaviour)pair.Value).isEnabled = b.isEnabled;
                }
            }
            var t = root.transform;
            var st = source.transform;
            if (parent == null || worldSpace)
            {
                t.position = st.position;
                t.rotation = st.rotation;
            }
            if (parent != null) t.SetParent(parent, worldSpace);
            if (root.Live) Engine.Propagate(root, true);
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var dst = new GameObject(src.name, src.transform is RectTransform);
            dst.self = src.self;
            map[src] = dst;
            map[src.transform] = dst.transform;
            dst.transform.CopyFrom(src.transform);
            for (int i = 1; i < src.comps.Count; i++)
            {
                map[src.comps[i]] = dst.AddRaw(src.comps[i].GetType());
            }
            foreach (var child in src.transform.children)
            {
                CloneTree(child.gameObject, map).transform.Link(dst.transform, -1);
            }
            return dst;
        }

        private static object New(Type t)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(t)) return ScriptableObject.Make(t);
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
        }

        private static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            for (var t = src.GetType(); t != null && t != typeof(object) && t.Assembly != typeof(object).Assembly
                 && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour)
                 && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                        || !Serializable(f.FieldType)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
                }
            }
        }

        private static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            // Nested containers such as a List of Lists, an array of Lists or a jagged array pass
            // here and are copied level by level, while Unity's serializer does not serialize
            // nested arrays or lists, so Instantiate there does not copy such fields.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            // Any struct passes here and CopyValue copies it whole, every field included. Unity's
            // serializer skips a custom struct field whose type lacks [Serializable], and for one
            // that has it copies only its serialized fields.
            if (t.IsValueType) return true;
            return t.IsSerializable && !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t)
                   && t.Assembly != typeof(object).Assembly && !(t.Namespace ?? "").StartsWith("System");
        }

        private static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            // A null field of a [Serializable] class type stays null in the clone. Unity's
            // serializer writes such a field inline and gives the clone a fresh instance instead.
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is Array a)
            {
                var n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                return n;
            }
            if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in list) n.Add(CopyValue(e, map, depth));
                return n;
            }
            if (depth >= 10 || !Serializable(v.GetType())) return v;
            var copy = New(v.GetType());
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }
    }
}
