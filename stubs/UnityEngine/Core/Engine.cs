// The engine stand-in's own entry (Unity has none: it is the host there) and Unity's UnityEngine.Time. Engine.Frame
// runs one frame the way Unity's player loop does: pending scene loads, Start of new behaviours, FixedUpdate,
// Update, coroutines, LateUpdate, deferred Destroy, end-of-frame coroutines. Lifecycle messages are found by
// reflection (public or not, on the class or a base; the most derived one wins) and an exception in one is logged,
// as Unity does, without stopping the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        private enum Message { Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationPause, OnApplicationQuit }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> comps = new List<Component>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        private static readonly List<Component> starting = new List<Component>();
        private static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();
        private static readonly Dictionary<Type, MethodInfo[]> messages = new Dictionary<Type, MethodInfo[]>();
        internal static bool inEndOfFrame;
        private static string dataPath, persistentPath, streamingPath;

        public static string DataPath
        {
            get => dataPath ??= Path.Combine(Directory.GetCurrentDirectory(), "data");
            set => dataPath = value;
        }

        public static string PersistentDataPath
        {
            get => persistentPath ??= Path.Combine(Path.GetTempPath(), "Bathyscapher");
            set => persistentPath = value;
        }

        public static string StreamingAssetsPath
        {
            get => streamingPath ?? DataPath;
            set => streamingPath = value;
        }

        public static string Version = "1.0";
        public static string Identifier = "com.DrasaRa.Bathyscapher";
        public static string Language = CultureInfo.CurrentUICulture.EnglishName.Split(' ')[0];
        public static bool HasQuit { get; private set; }

        // An object outside the scene, as a prefab asset is: no messages, not found, kept over scene loads.
        public static GameObject Prefab(string name) => new GameObject(name) { asset = true };

        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            SceneManager.Process();
            for (int i = 0; i < starting.Count; i++)
            {
                var c = starting[i];
                if (!c.destroyed && c.running && !c.started)
                {
                    c.started = true;
                    Send(c, Message.Start);
                }
            }
            starting.Clear();
            // FixedUpdate runs exactly once per Frame call, whatever the delta, and Time.deltaTime
            // inside it is the frame's delta. Unity runs FixedUpdate zero or more times per frame
            // to keep pace with Time.fixedDeltaTime, and there deltaTime reads as fixedDeltaTime.
            // This stub stores fixedDeltaTime but never reads it.
            Each(Message.FixedUpdate);
            Each(Message.Update);
            Resume(false);
            Each(Message.LateUpdate);
            Reap();
            Resume(true);
            Reap();
            objects.RemoveAll(o => o.destroyed);
            comps.RemoveAll(c => c.destroyed);
        }

        public static void Pause(bool paused)
        {
            foreach (var c in comps.ToArray())
            {
                if (c.awoken && !c.destroyed && c.go.Live) Send(c, Message.OnApplicationPause, paused);
            }
            if (paused) PlayerPrefs.Save();
        }

        public static void Quit()
        {
            if (HasQuit) return;
            HasQuit = true;
            foreach (var c in comps.ToArray())
            {
                if (c.awoken && !c.destroyed && c.go.Live) Send(c, Message.OnApplicationQuit);
            }
            PlayerPrefs.Save();
        }

        public static void Reset()
        {
            foreach (var go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parentT == null) DestroyNow(go);
            }
            Resources.Reset();
            objects.Clear();
            comps.Clear();
            routines.Clear();
            starting.Clear();
            doomed.Clear();
            Time.Reset();
            SceneManager.Reset();
            PlayerPrefs.Reset();
            Application.targetFrameRate = -1;
            HasQuit = false;
        }

        private static void Each(Message m)
        {
            foreach (var c in comps.ToArray())
            {
                if (c.running && c.started && !c.destroyed) Send(c, m);
            }
        }

        private static void Resume(bool endOfFrame)
        {
            inEndOfFrame = endOfFrame;
            foreach (var co in routines.ToArray())
            {
                if (!co.done && co.Ready(endOfFrame)) co.Step();
            }
            inEndOfFrame = false;
            routines.RemoveAll(co => co.done);
        }

        private static void Reap()
        {
            for (bool any = true; any;)
            {
                any = false;
                foreach (var d in doomed.ToArray())
                {
                    if (d.at > Time.time) continue;
                    doomed.Remove(d);
                    DestroyNow(d.obj);
                    any = true;
                }
            }
        }

        internal static void DestroyLater(Object obj, float t)
        {
            if (!doomed.Exists(d => ReferenceEquals(d.obj, obj))) doomed.Add((obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            switch (obj)
            {
                case GameObject g:
                    var tree = new List<GameObject>();
                    Tree(g, tree, false);
                    foreach (var go in tree)
                    {
                        foreach (var c in go.comps.ToArray()) Stop(c);
                    }
                    foreach (var go in tree)
                    {
                        foreach (var c in go.comps.ToArray())
                        {
                            if (c.awoken && !c.destroyed) Send(c, Message.OnDestroy);
                        }
                    }
                    g.transform.Link(null, -1);
                    foreach (var go in tree)
                    {
                        go.destroyed = true;
                        foreach (var c in go.comps) c.destroyed = true;
                    }
                    break;
                case Transform _:
                    Debug.LogError("Destroying the Transform component of a GameObject is not permitted.");
                    break;
                case Component c:
                    Stop(c);
                    if (c.awoken) Send(c, Message.OnDestroy);
                    c.destroyed = true;
                    c.go.comps.Remove(c);
                    break;
                case ScriptableObject so:
                    Send(so, Message.OnDisable);
                    Send(so, Message.OnDestroy);
                    so.destroyed = true;
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        private static void Stop(Component c)
        {
            Deactivate(c);
            if (c is MonoBehaviour mb) StopCoroutines(mb);
        }

        private static void Tree(GameObject g, List<GameObject> list, bool activeOnly)
        {
            list.Add(g);
            foreach (var t in g.transform.children)
            {
                if (!activeOnly || t.gameObject.self) Tree(t.gameObject, list, activeOnly);
            }
        }

        internal static void Propagate(GameObject g, bool on)
        {
            var tree = new List<GameObject>();
            Tree(g, tree, true);
            foreach (var go in tree)
            {
                if (go.destroyed || go.Live != on) continue;
                foreach (var c in go.comps.ToArray())
                {
                    if (on) Activate(c);
                    else Stop(c);
                }
            }
        }

        internal static void Activate(Component c)
        {
            if (c is Transform || c.destroyed || !c.go.Live) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, Message.Awake);
                if (c.destroyed || !c.go.Live) return;
            }
            if (c.running || (c is Behaviour b && !b.isEnabled)) return;
            c.running = true;
            Send(c, Message.OnEnable);
            if (!c.started) starting.Add(c);
        }

        internal static void Deactivate(Component c)
        {
            if (!c.running) return;
            c.running = false;
            Send(c, Message.OnDisable);
        }

        internal static void Wake(Object so)
        {
            Send(so, Message.Awake);
            Send(so, Message.OnEnable);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.destroyed || !owner.go.Live)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            routines.Add(co);
            co.Step();
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in routines)
            {
                if (ReferenceEquals(co.owner, owner)) co.done = true;
            }
        }

        private static void Send(object target, Message m, object arg = null)
        {
            var type = target.GetType();
            if (!messages.TryGetValue(type, out var found))
            {
                found = new MethodInfo[10];
                for (int i = 0; i < found.Length; i++)
                {
                    var args = i == (int)Message.OnApplicationPause ? new[] { typeof(bool) } : Type.EmptyTypes;
                    for (var t = type; t != null && t != typeof(Object) && found[i] == null; t = t.BaseType)
                    {
                        found[i] = t.GetMethod(((Message)i).ToString(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                                               | BindingFlags.DeclaredOnly, null, args, null);
                    }
                }
                messages[type] = found;
            }
            var method = found[(int)m];
            if (method == null) return;
            try
            {
                var result = method.Invoke(target, arg == null ? null : new[] { arg });
                // Any message that returns an IEnumerator is started as a coroutine here, Update,
                // LateUpdate and FixedUpdate included. Unity reports an error for those three
                // instead of running them as coroutines.
                if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        internal static float realtime;
        /// <summary>
        /// Unity's Time.frameCount is public, and its Time also has timeScale, unscaledTime and
        /// realtimeSinceStartup. This stub keeps frameCount and realtime internal and has no time
        /// scale, so time and deltaTime always follow the unscaled step given to Frame.
        /// </summary>
        internal static int frameCount;

        internal static void Advance(float dt)
        {
            frameCount++;
            realtime += dt;
            // Unity caps deltaTime at Time.maximumDeltaTime, while this stub takes any step as
            // given, however large.
            deltaTime = dt;
            time += dt;
        }

        internal static void Reset()
        {
            time = deltaTime = realtime = 0f;
            frameCount = 0;
            fixedDeltaTime = 0.02f;
        }
    }
}
