// Stand-in for AppLovin's legacy Unity plugin (ads; no network here). A rewarded video loads at once and, when
// shown, plays to the end (unless a test sets ClosedEarly: then no reward is approved): the plugin's events are sent on
// the next frame, as UnitySendMessage would, to the method onAppLovinEventReceived(string) of the components on the
// listener GameObject named by SetUnityAdListener.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class AppLovin
{
    private const string ListenerMethod = "onAppLovinEventReceived";
    private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    private static readonly Queue<string> events = new Queue<string>();
    private static string listenerName;
    private static bool loaded;
    private static Messenger messenger;
    private static Type[] listenerTypes;

    public static bool ClosedEarly { get; set; }

    public static void InitializeSdk() { }

    public static void SetUnityAdListener(string gameObjectName) { listenerName = gameObjectName; }

    public static bool IsIncentInterstitialReady() => loaded;

    public static void LoadRewardedInterstitial()
    {
        loaded = true;
        Send("LOADEDREWARDED");
    }

    public static void ShowRewardedInterstitial()
    {
        if (!loaded)
        {
            Send("DISPLAYFAILED");
            return;
        }
        loaded = false;
        if (ClosedEarly)
            Send("DISPLAYEDREWARDED", "VIDEOBEGAN", "VIDEOSTOPPED", "HIDDENREWARDED");
        else
            Send("DISPLAYEDREWARDED", "VIDEOBEGAN", "VIDEOSTOPPED", "REWARDAPPROVEDINFO", "HIDDENREWARDED");
    }

    private static void Send(params string[] names)
    {
        foreach (var name in names)
            events.Enqueue(name);
        if (messenger == null)
        {
            var go = new GameObject("~AppLovin");
            UnityEngine.Object.DontDestroyOnLoad(go);
            messenger = go.AddComponent<Messenger>();
        }
    }

    private static void Deliver(string e)
    {
        listenerTypes = listenerTypes ?? AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException x) { return x.Types.Where(t => t != null).ToArray(); } })
            .Where(t => typeof(MonoBehaviour).IsAssignableFrom(t) && t.GetMethod(ListenerMethod, Flags, null, new[] { typeof(string) }, null) != null)
            .ToArray();
        foreach (var type in listenerTypes)
        {
            var listener = UnityEngine.Object.FindObjectOfType(type) as Component;
            if (listener != null && listener.gameObject.name == listenerName)
                type.GetMethod(ListenerMethod, Flags, null, new[] { typeof(string) }, null).Invoke(listener, new object[] { e });
        }
    }

    private class Messenger : MonoBehaviour
    {
        private void Update()
        {
            int count = events.Count;
            for (int i = 0; i < count; i++)
                Deliver(events.Dequeue());
        }
    }
}
