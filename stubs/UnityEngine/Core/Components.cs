// Stand-in for Unity's UnityEngine.Component, Behaviour, MonoBehaviour and ScriptableObject (the engine can't be had
// here): a component belongs to one GameObject; its lifecycle messages (Awake, OnEnable, Start, Update, ...) are
// found by name and sent by the Engine class. Coroutines run on the Engine's frames and stop when the object is
// deactivated or destroyed (disabling the behaviour alone does not stop them, as in Unity).
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        [ThreadStatic] internal static GameObject building;
        internal GameObject go;
        internal bool awoken, running, started;

        public Component()
        {
            go = building;
        }

        public GameObject gameObject => go;
        public Transform transform => go.transform;

        public override string name
        {
            get => go != null ? go.name : base.name;
            set
            {
                if (go != null) go.name = value;
                else base.name = value;
            }
        }

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (value) Engine.Activate(this);
                else Engine.Deactivate(this);
            }
        }

        public bool isActiveAndEnabled => running;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in Engine.routines)
            {
                if (co.owner == this && co.routine == routine) co.done = true;
            }
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this) routine.done = true;
        }

        public void StopAllCoroutines() => Engine.StopCoroutines(this);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = Make(type);
            Engine.Wake(so);
            return so;
        }

        internal static ScriptableObject Make(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }
}
