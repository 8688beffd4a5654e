// Stand-in for Unity's Android JNI bridge (UnityEngine.AndroidJavaObject / AndroidJavaClass / AndroidJavaProxy /
// AndroidJavaRunnable / AndroidJavaException; the engine and a Java VM can't be had here): a Java object is a class name
// plus the values it holds, and every call is answered by the device stand-in (AndroidDevice.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public sealed class AndroidJavaException : Exception
    {
        internal AndroidJavaException(string message) : base(message) { }
    }

    public partial class AndroidJavaObject : IDisposable
    {
        internal readonly string className;
        internal readonly object[] ctorArgs;
        internal readonly Dictionary<string, object> members = new Dictionary<string, object>();
        internal object value;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            ctorArgs = args ?? new object[] { null };
            if (className == "java.lang.String" && ctorArgs.Length > 0) value = ctorArgs[0];
        }

        internal static AndroidJavaObject Make(string className, object value, params (string, object)[] members)
        {
            var o = new AndroidJavaObject(className) { value = value };
            foreach (var (name, v) in members) o.members[name] = v;
            return o;
        }

        public T Call<T>(string methodName, params object[] args) => As<T>(Device.Answer(this, methodName, args ?? new object[] { null }));
        public void Call(string methodName, params object[] args) => Device.Answer(this, methodName, args ?? new object[] { null });
        /// <summary>
        /// CallStatic and GetStatic are answered just like instance calls on this object; in Unity
        /// they reach a static member of the Java class.
        /// </summary>
        public T CallStatic<T>(string methodName, params object[] args) => Call<T>(methodName, args);
        public void CallStatic(string methodName, params object[] args) => Call(methodName, args);
        public T Get<T>(string fieldName) => As<T>(Device.Field(this, fieldName));
        public T GetStatic<T>(string fieldName) => Get<T>(fieldName);

        /// <summary>
        /// Disposing frees nothing, as no Java reference is held; Unity's Dispose releases the
        /// object's JNI reference.
        /// </summary>
        public void Dispose() { }

        internal static T As<T>(object v)
        {
            if (v == null) return default;
            if (v is T t) return t;
            if (v is AndroidJavaObject boxed) return boxed.value != null ? As<T>(boxed.value) : default;
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)Make(v is string ? "java.lang.String" : "java.lang.Object", v);
            return (T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public class AndroidJavaProxy
    {
        public readonly string javaInterface;

        public AndroidJavaProxy(string javaInterface) { this.javaInterface = javaInterface; }

        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            args = args ?? new object[0];
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (var t = GetType(); t != null && t != typeof(AndroidJavaProxy); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(flags | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != methodName || m.GetParameters().Length != args.Length) continue;
                    var ps = m.GetParameters();
                    var converted = new object[args.Length];
                    for (var i = 0; i < args.Length; i++)
                        converted[i] = args[i] == null || ps[i].ParameterType.IsInstanceOfType(args[i]) ? args[i] : Convert.ChangeType(args[i], ps[i].ParameterType, CultureInfo.InvariantCulture);
                    var result = m.Invoke(this, converted);
                    return result == null ? null : AndroidJavaObject.As<AndroidJavaObject>(result);
                }
            }
            throw new AndroidJavaException("No such proxy method: " + javaInterface + "." + methodName);
        }
    }
}
