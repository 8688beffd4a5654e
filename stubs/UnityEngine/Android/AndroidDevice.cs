// Stand-in for the Android device behind Unity's JNI bridge (the engine, Java and a phone can't be had here): answers
// the few Java calls the game makes with this machine's values (files dir = Application.persistentDataPath, locale
// en_US, a stable device id kept under persistentDataPath, not an emulator, no other apps installed) and does nothing /
// returns the default for the rest. Its Play billing answers unpaid: a purchase is cancelled through the listener proxy
// unless a test sets Device.PurchasePaid; even then its validation refuses, as no licence key was handed to init.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public partial class AndroidJavaObject
    {
        public static class Device
        {
            public static bool PurchasePaid { get; set; }

            private static AndroidJavaObject activity;
            private static AndroidJavaObject resolver;
            private static AndroidJavaObject notifications;

            private static AndroidJavaObject Activity => activity ?? (activity = new AndroidJavaObject("android.app.Activity"));

            private static AndroidJavaObject Locale() => Make("java.util.Locale", null, ("getLanguage", "en"), ("getCountry", "US"));

            private static AndroidJavaObject File(string path) => Make("java.io.File", null, ("getAbsolutePath", path), ("getPath", path));

            private static AndroidJavaObject List(params object[] items) => Make("java.util.ArrayList", new List<object>(items));

            internal static object Field(AndroidJavaObject target, string name)
            {
                if (target.members.TryGetValue(name, out var v)) return v;
                switch (target.className + "." + name)
                {
                    case "com.unity3d.player.UnityPlayer.currentActivity": return Activity;
                    // The OS release and SDK level are fixed at Android 10 (API 29), and the model
                    // is a set name, whatever this machine runs.
                    case "android.os.Build$VERSION.RELEASE": return "10";
                    case "android.os.Build$VERSION.SDK_INT": return 29;
                    case "android.os.Build.MODEL": return "Stand-in device";
                    case "android.content.Context.TELEPHONY_SERVICE": return "phone";
                    case "android.content.Context.WINDOW_SERVICE": return "window";
                    case "android.os.Environment.MEDIA_MOUNTED": return "mounted";
                    case "java.util.TimeZone.SHORT": return 0;
                    case "android.content.res.Configuration.locale": return Locale();
                }
                if (target.className == "android.content.Intent" && name.StartsWith("ACTION_")) return "android.intent.action." + name.Substring(7);
                if (target.className == "android.content.Intent" && name.StartsWith("EXTRA_")) return "android.intent.extra." + name.Substring(6);
                return null;
            }

            internal static object Answer(AndroidJavaObject target, string method, object[] args)
            {
                if (args.Length == 0 && target.members.TryGetValue(method, out var member)) return member;
                var list = target.value as List<object>;
                switch (target.className + "." + method)
                {
                    case "android.app.Activity.getFilesDir": return File(Application.persistentDataPath);
                    case "android.app.Activity.getPackageName": return Application.identifier;
                    case "android.app.Activity.getContentResolver": return new AndroidJavaObject("android.content.ContentResolver");
                    case "android.app.Activity.getIntent": return new AndroidJavaObject("android.content.Intent");
                    case "android.app.Activity.getPackageManager": return new AndroidJavaObject("android.content.pm.PackageManager");
                    case "android.app.Activity.getResources": return Make("android.content.res.Resources", null, ("getConfiguration", new AndroidJavaObject("android.content.res.Configuration")));
                    // Only the window service exists here; any other service name gives null,
                    // where Android hands back that service (for "phone", a TelephonyManager).
                    case "android.app.Activity.getSystemService": return (string)args[0] == "window" ? new AndroidJavaObject("android.view.WindowManager") : null;
                    case "android.app.Activity.detectEmulator": ((AndroidJavaRunnable)args[1])(); return null;
                    case "android.app.Activity.getLocalNotificationProcessor": return notifications ?? (notifications = Make("mobi.torrolor.unity.LocalNotificationProcessor", new List<object>()));
                    case "android.app.Activity.getPurchaseResolver": return resolver ?? (resolver = new AndroidJavaObject("mobi.torrolor.unity.purchase.PurchaseResolver"));
                    case "android.provider.Settings$Secure.getString": return (string)args[1] == "android_id" ? DeviceId() : null;
                    case "android.content.pm.PackageManager.queryIntentActivities": return List();
                    // versionCode is always 1 and versionName is Application.version, not the
                    // values of an installed package.
                    case "android.content.pm.PackageManager.getPackageInfo": return Make("android.content.pm.PackageInfo", null, ("versionCode", 1), ("versionName", Application.version));
                    case "android.view.WindowManager.getDefaultDisplay": return new AndroidJavaObject("android.view.Display");
                    case "android.view.Display.getMetrics":
                        var metrics = (AndroidJavaObject)args[0];
                        metrics.members["widthPixels"] = Screen.width;
                        metrics.members["heightPixels"] = Screen.height;
                        // Width and height are this machine's Screen size and the density is fixed
                        // at 3, not read from a real display.
                        metrics.members["density"] = 3f;
                        return null;
                    // These setters hand back the same intent for chaining, as Android does, but
                    // they store nothing, so any action, type, data, extras or flags set on the
                    // intent are lost.
                    case "android.content.Intent.setAction":
                    case "android.content.Intent.setType":
                    case "android.content.Intent.putExtra":
                    case "android.content.Intent.setData":
                    case "android.content.Intent.addCategory":
                    case "android.content.Intent.setFlags":
                    case "android.content.Intent.setComponent": return target;
                    case "android.content.Intent.createChooser": return new AndroidJavaObject("android.content.Intent");
                    case "android.net.Uri.parse": return Make("android.net.Uri", null, ("toString", args[0]));
                    case "java.util.Locale.getDefault": return Locale();
                    // On Windows, TimeZoneInfo.Local.Id is a Windows zone name, where Java's getID
                    // gives an IANA id.
                    case "java.util.TimeZone.getDefault": return Make("java.util.TimeZone", null, ("getID", TimeZoneInfo.Local.Id));
                    // The Date argument is ignored: this tells whether daylight time holds now,
                    // where Java checks the given date.
                    case "java.util.TimeZone.inDaylightTime": return TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now);
                    // The style argument is ignored, so even TimeZone.SHORT gives .NET's long
                    // standard or daylight name.
                    case "java.util.TimeZone.getDisplayName": return (bool)args[0] ? TimeZoneInfo.Local.DaylightName : TimeZoneInfo.Local.StandardName;
                    case "java.lang.Runtime.getRuntime": return new AndroidJavaObject("java.lang.Runtime");
                    case "java.lang.Runtime.availableProcessors": return Environment.ProcessorCount;
                    case "android.os.Environment.getExternalStorageState": return "mounted";
                    // External storage is the app's persistentDataPath, the same folder
                    // getFilesDir gives, not a separate shared folder.
                    case "android.os.Environment.getExternalStorageDirectory": return File(Application.persistentDataPath);
                    case "java.lang.reflect.Array.newInstance": return Make("java.lang.Object[]", new List<object>(new object[Convert.ToInt32(args[1])]));
                    case "java.lang.reflect.Array.set": ((List<object>)((AndroidJavaObject)args[0]).value)[Convert.ToInt32(args[1])] = args[2]; return null;
                    case "java.util.ArrayList.isEmpty": return list.Count == 0;
                    case "java.util.ArrayList.size": return list.Count;
                    case "java.util.ArrayList.get": return list[Convert.ToInt32(args[0])];
                    case "mobi.torrolor.unity.LocalNotificationProcessor.areNotificationsEnabled": return true;
                    case "mobi.torrolor.unity.LocalNotificationProcessor.addLocalNotification": list.Add(args); return null;
                    case "mobi.torrolor.unity.LocalNotificationProcessor.cancelAllLocalNotifications": list.Clear(); return null;
                }
                return target == resolver ? Billing(method, args) : null;
            }

            private static string DeviceId()
            {
                var path = Path.Combine(Application.persistentDataPath, "android_id");
                if (System.IO.File.Exists(path)) return System.IO.File.ReadAllText(path).Trim();
                var id = Guid.NewGuid().ToString("N").Substring(0, 16);
                Directory.CreateDirectory(Application.persistentDataPath);
                System.IO.File.WriteAllText(path, id);
                return id;
            }

            // The Play billing resolver (members: "items" = the shop item proxies, "listener" = the purchase listener proxy).
            private static object Billing(string method, object[] args)
            {
                switch (method)
                {
                    case "init":
                        resolver.members["items"] = ((AndroidJavaObject)args[0]).value;
                        resolver.members["listener"] = args[1];
                        resolver.members["initiated"] = true;
                        ((AndroidJavaRunnable)args[3])?.Invoke();
                        return null;
                    case "isInitiated": return resolver.members.ContainsKey("initiated");
                    case "getProductsInfo":
                        // The store's prices can't be had on this machine.
                        ((AndroidJavaRunnable)args[1])?.Invoke();
                        return null;
                    case "getActiveSubscriptions": return List();
                    case "purchaseInApp": Purchase((AndroidJavaProxy)args[0]); return null;
                    case "purchaseSubscription": Purchase(FindItem((string)args[1])); return null;
                    // The signature is checked with the licence key that init was handed; the app hands none
                    // (KeyGenerator gives no key), so no purchase passes, whatever PurchasePaid says.
                    case "validatePurchase": return false;
                    case "confirmPendingPurchase": return PurchasePaid;
                }
                return null;
            }

            private static AndroidJavaProxy FindItem(string inAppId)
            {
                foreach (var item in (List<object>)resolver.members["items"])
                    if (item is AndroidJavaProxy p && As<string>(p.Invoke("getInAppId", new object[0])) == inAppId) return p;
                return null;
            }

            private static void Purchase(AndroidJavaProxy item)
            {
                var listener = (AndroidJavaProxy)resolver.members["listener"];
                var inAppId = As<string>(item.Invoke("getInAppId", new object[0]));
                if (!PurchasePaid)
                {
                    listener.Invoke("purchaseCanceled", new object[] { inAppId });
                    return;
                }
                var token = Guid.NewGuid().ToString("N");
                var json = "{\"orderId\":\"GPA." + token.Substring(0, 16) + "\",\"packageName\":\"" + Application.identifier + "\",\"productId\":\"" + inAppId +
                           "\",\"purchaseTime\":" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + ",\"purchaseState\":0,\"purchaseToken\":\"" + token + "\"}";
                // Unsigned: no store key exists here, the "signature" is only a digest of the purchase data.
                var signature = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(json)));
                var product = Make("mobi.torrolor.unity.purchase.Product", null, ("getSku", inAppId), ("getJson", json), ("getSignature", signature),
                    ("getProductType", As<int>(item.Invoke("getProductType", new object[0]))), ("getPurchase", Make("com.android.billingclient.api.Purchase", json)));
                listener.Invoke("processPurchase", new object[] { product });
            }
        }
    }
}
