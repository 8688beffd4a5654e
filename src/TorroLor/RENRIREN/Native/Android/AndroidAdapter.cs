/*
 * Reads device, app and environment facts from the Android runtime through Unity's Java bridge and
 * exposes them as INativeAdapter string properties. Each getter calls a private static helper that
 * reaches into Java classes or into the current activity, which GetCurrentActivity fetches again
 * on every call, so nothing is cached and every read makes fresh Java calls. Several helpers catch
 * Java exceptions and return fixed values such as -1, 0, "error" or an empty string instead of
 * throwing. FacebookExtInfo gathers most of these helpers into one JSON array string whose element
 * order is fixed.
 */
using UnityEngine;
using SimpleJSON;
using System;

namespace TorroLor.RENRIREN.Native.Android
{
    public class AndroidAdapter : INativeAdapter
    {
        public AndroidAdapter()
        {
            return;
        }

        public string DeviceId
        {
            get
            {
                return GetDeviceId();
            }
        }

        public string DeviceOSVersion
        {
            get
            {
                return GetDeviceOSVersion();
            }
        }

        public string PendingQuery
        {
            get
            {
                return GetIntentQuery();
            }
        }

        public string CurrentLocale
        {
            get
            {
                return GetCurentLocale();
            }
        }

        public string AdvertisingIdentifier
        {
            get
            {
                return GetDeviceIAD();
            }
        }

        public string FacebookExtInfo
        {
            get
            {
                return GetFacebookExtInfo();
            }
        }

        /// <summary>
        /// Reads the Settings.Secure "android_id" value through the activity's ContentResolver;
        /// only the activity wrapper is disposed by the using block.
        /// </summary>
        private static string GetDeviceId()
        {
            using (var activity = GetCurrentActivity())
            {
                var contentResolver = activity.Call<AndroidJavaObject>("getContentResolver");
                var secure = new AndroidJavaClass("android.provider.Settings$Secure");

                return secure.CallStatic<string>("getString", contentResolver, "android_id");
            }
        }

        /// <summary>
        /// Returns Build.VERSION.RELEASE; it is also the fifth element of the FacebookExtInfo
        /// array.
        /// </summary>
        private static string GetDeviceOSVersion()
        {
            using (var version = new AndroidJavaClass("android.os.Build$VERSION"))
            {
                return version.GetStatic<string>("RELEASE");
            }
        }

        /// <summary>
        /// Returns only the country part of the default Java locale, lowercased, so a default of
        /// en_US yields "us"; a locale without a country gives an empty string.
        /// </summary>
        private static string GetCurentLocale()
        {
            using (var localeClass = new AndroidJavaClass("java.util.Locale"))
            using (var localeObject = localeClass.CallStatic<AndroidJavaObject>("getDefault"))
            {
                return localeObject.Call<string>("getCountry").ToLowerInvariant();
            }
        }

        private static string GetIntentQuery()
        {
            using (var activity = GetCurrentActivity())
            {
                var intentObject = activity.Call<AndroidJavaObject>("getIntent");
                var uriObject = intentObject.Call<AndroidJavaObject>("getData");

                return uriObject != null ? uriObject.Call<string>("getQuery") : null;
            }
        }
        
        /// <summary>
        /// Asks AdvertisingIdClient for the advertising ID, passing the activity as the Context
        /// argument; any exception, including the Java class being absent, is swallowed and an
        /// empty string is returned.
        /// </summary>
        private static string GetDeviceIAD()
        {
            using (var activity = GetCurrentActivity())
            {
                try
                {
                    var googlePlayServicesClass = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
                    var advertisingIdClientInfo = googlePlayServicesClass.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo",
                        new object[] {activity});

                    return advertisingIdClientInfo.Call<string>("getId");
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// The position of each element is its meaning: a fixed tag, package name, version code,
        /// version name, OS version, model, locale, time zone name, carrier, display width, height
        /// and density, core count, total and available external storage in GB, then the time zone
        /// ID. Adding, removing or reordering an Add call shifts every later element. Failed
        /// lookups appear as -1, "error", 0 or "0" rather than being left out, so the array length
        /// stays the same.
        /// </summary>
        private static string GetFacebookExtInfo()
        {
            var infoArray = new JSONArray();
            infoArray.Add("a2");
            infoArray.Add(GetPackageName());
            infoArray.Add(GetVersionCode());
            infoArray.Add(GetVersionName());
            infoArray.Add(GetDeviceOSVersion());
            infoArray.Add(GetModel());
            infoArray.Add(GetLocale());
            infoArray.Add(GetTimeZone());
            infoArray.Add(GetCarrier());
            infoArray.Add(GetDisplayWidth());
            infoArray.Add(GetDisplayHeight());
            infoArray.Add(GetDisplayDensity());
            infoArray.Add(GetCPUCores());
            infoArray.Add((float) GetTotalExternalStorageGB());
            infoArray.Add((float) GetAvailableExternalStorageGB());
            infoArray.Add(GetTimeZoneIdentifier());

            return infoArray.ToString();
        }

        /// <summary>
        /// Reads UnityPlayer's static currentActivity field. The UnityPlayer class wrapper is
        /// disposed here, but the returned activity wrapper belongs to the caller, which is why
        /// most helpers put this call in a using block.
        /// </summary>
        private static AndroidJavaObject GetCurrentActivity()
        {
            using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                return unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            }
        }

        /// <summary>
        /// Also used by GetVersionCode and GetVersionName as the key for looking up this app's own
        /// PackageInfo.
        /// </summary>
        private static string GetPackageName()
        {
            using (var activity = GetCurrentActivity())
            {
                return activity.Call<string>("getPackageName");
            }
        }

        /// <summary>
        /// Calls getPackageInfo with flags 0, which asks for no extra package details, and reads
        /// the versionCode field; any exception returns -1.
        /// </summary>
        private static int GetVersionCode()
        {
            using (var activity = GetCurrentActivity())
            {
                try
                {
                    var packageManager = activity.Call<AndroidJavaObject>("getPackageManager");
                    var packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo",
                        new object[] {GetPackageName(), 0});

                    return packageInfo.Get<int>("versionCode");
                }
                catch
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Same lookup as GetVersionCode but reads versionName, and a failure returns the literal
        /// "error" rather than null or an empty string.
        /// </summary>
        private static string GetVersionName()
        {
            using (var activity = GetCurrentActivity())
            {
                try
                {
                    var packageManager = activity.Call<AndroidJavaObject>("getPackageManager");
                    var packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo",
                        new object[] {GetPackageName(), 0});

                    return packageInfo.Get<string>("versionName");
                }
                catch
                {
                    return "error";
                }
            }
        }

        private static string GetModel()
        {
            using (var build = new AndroidJavaClass("android.os.Build"))
            {
                return build.GetStatic<string>("MODEL");
            }
        }

        /// <summary>
        /// Prefers the locale from the activity's resource configuration and falls back to the
        /// default Java locale only if reading it throws. Language and country are joined by an
        /// underscore with their case kept, e.g. "en_US", or "en_" when no country is set; this
        /// differs from CurrentLocale, which returns only the lowercased country.
        /// </summary>
        private static string GetLocale()
        {
            using (var activity = GetCurrentActivity())
            {
                AndroidJavaObject locale = null;
                try
                {
                    var resources = activity.Call<AndroidJavaObject>("getResources");
                    var configuration = resources.Call<AndroidJavaObject>("getConfiguration");
                    locale = configuration.Get<AndroidJavaObject>("locale");
                }
                catch
                {
                    var localeClass = new AndroidJavaClass("java.util.Locale");
                    locale = localeClass.CallStatic<AndroidJavaObject>("getDefault");
                }

                var language = locale.Call<string>("getLanguage");
                var country = locale.Call<string>("getCountry");

                return string.Format("{0}_{1}", language, country);
            }
        }

        /// <summary>
        /// Picks the daylight or standard short name of the default time zone depending on whether
        /// the current moment, taken from a new java.util.Date, falls in daylight time, then
        /// uppercases it. The SHORT style constant is read from the TimeZone class rather than
        /// written as a number.
        /// </summary>
        private static string GetTimeZone()
        {
            using (var tzClass = new AndroidJavaClass("java.util.TimeZone"))
            {
                var tzObject = tzClass.CallStatic<AndroidJavaObject>("getDefault");
                var inDayLight = tzObject.Call<bool>("inDaylightTime",
                    new object[] {new AndroidJavaObject("java.util.Date")});
                var daylight = tzClass.GetStatic<int>("SHORT");

                return tzObject.Call<string>("getDisplayName", inDayLight, daylight).ToUpper();
            }
        }

        /// <summary>
        /// Returns the zone ID such as "Europe/Berlin", unlike GetTimeZone, which returns the short
        /// display name.
        /// </summary>
        private static string GetTimeZoneIdentifier()
        {
            var activity = GetCurrentActivity();

            using (var tzClass = new AndroidJavaClass("java.util.TimeZone"))
            {
                var tzObject = tzClass.CallStatic<AndroidJavaObject>("getDefault");
                return tzObject.Call<string>("getID");
            }
        }

        /// <summary>
        /// Gets the telephony service by the Context.TELEPHONY_SERVICE name; "NoCarrier" is
        /// returned only when that service is null, otherwise whatever getNetworkOperatorName
        /// reports is passed through.
        /// </summary>
        private static string GetCarrier()
        {
            using (var activity = GetCurrentActivity())
            {
                var contextClass = new AndroidJavaClass("android.content.Context");
                var telephonyService = contextClass.GetStatic<string>("TELEPHONY_SERVICE");
                var telephonyObject = activity.Call<AndroidJavaObject>("getSystemService", telephonyService);

                return telephonyObject != null ? telephonyObject.Call<string>("getNetworkOperatorName") : "NoCarrier";
            }
        }

        /// <summary>
        /// Width, height and density each fetch their own DisplayMetrics, and return 0 or "0" when
        /// GetDisplayMetrics yields null.
        /// </summary>
        private static int GetDisplayWidth()
        {
            using (var displayMetricsObject = GetDisplayMetrics())
            {
                return displayMetricsObject != null ? displayMetricsObject.Get<int>("widthPixels") : 0;
            }
        }

        private static int GetDisplayHeight()
        {
            using (var displayMetricsObject = GetDisplayMetrics())
            {
                return displayMetricsObject != null ? displayMetricsObject.Get<int>("heightPixels") : 0;
            }
        }

        private static string GetDisplayDensity()
        {
            using (var displayMetricsObject = GetDisplayMetrics())
            {
                // Density is formatted with two decimals, so a density of 3 becomes "3.00" and 1.5
                // becomes "1.50".
                return displayMetricsObject != null ? displayMetricsObject.Get<float>("density").ToString("0.00") : "0";
            }
        }

        /// <summary>
        /// getMetrics writes into the object passed to it, so a fresh DisplayMetrics must exist
        /// before the call. Returns null when the window service is missing or any Java call
        /// throws; the returned wrapper is disposed by the caller's using block.
        /// </summary>
        private static AndroidJavaObject GetDisplayMetrics()
        {
            using (var activity = GetCurrentActivity())
            {
                try
                {
                    var contextClass = new AndroidJavaClass("android.content.Context");
                    var windowService = contextClass.GetStatic<string>("WINDOW_SERVICE");
                    var windowObject = activity.Call<AndroidJavaObject>("getSystemService", windowService);

                    if (windowObject != null)
                    {
                        var displayObject = windowObject.Call<AndroidJavaObject>("getDefaultDisplay");
                        var displayMetricsObject = new AndroidJavaObject("android.util.DisplayMetrics");

                        displayObject.Call("getMetrics", new object[] {displayMetricsObject});

                        return displayMetricsObject;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Math.Max clamps the reported processor count to at least 1, so a reported 0 becomes 1.
        /// </summary>
        private static int GetCPUCores()
        {
            using (var runTime = new AndroidJavaClass("java.lang.Runtime"))
            {
                var runTimeObject = runTime.CallStatic<AndroidJavaObject>("getRuntime");
                var count = runTimeObject.Call<int>("availableProcessors");

                return Math.Max(count, 1);
            }
        }

        private static long GetTotalExternalStorageGB()
        {
            return GetExternalStorageGB("getBlockCount");
        }

        private static long GetAvailableExternalStorageGB()
        {
            return GetExternalStorageGB("getAvailableBlocks");
        }

        /// <summary>
        /// The storageProperty argument names the StatFs method that supplies the block count,
        /// getBlockCount for total space or getAvailableBlocks for free space. Both counts are
        /// stored as long before multiplying by getBlockSize. Returns 0 when storage is not
        /// mounted, and also when any StatFs call throws, because sizeBytes then stays 0.
        /// </summary>
        private static long GetExternalStorageGB(string storageProperty)
        {
            var sizeBytes = 0L;

            if (ExternalStorageExists())
            {
                try
                {
                    using (var environmentClass = new AndroidJavaClass("android.os.Environment"))
                    {
                        var roots = environmentClass.CallStatic<AndroidJavaObject>("getExternalStorageDirectory");
                        var stats = new AndroidJavaObject("android.os.StatFs", roots.Call<string>("getPath"));

                        long blockCount = stats.Call<int>(storageProperty);
                        long blockSize = stats.Call<int>("getBlockSize");

                        // For example, 1,000,000 blocks of 4096 bytes give 4,096,000,000 bytes,
                        // which ConvertBytesToGB divides by 1,073,741,824 to get about 3.81 and
                        // rounds to 4.
                        sizeBytes = blockCount * blockSize;
                    }
                }
                catch
                {
                }

                return ConvertBytesToGB(sizeBytes);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// True only when getExternalStorageState equals MEDIA_MOUNTED; any other reported state,
        /// such as a read-only mount, gives false.
        /// </summary>
        private static bool ExternalStorageExists()
        {
            using (var environmentClass = new AndroidJavaClass("android.os.Environment"))
            {
                var mediaMounted = environmentClass.GetStatic<string>("MEDIA_MOUNTED");
                var deviceStorageState = environmentClass.CallStatic<string>("getExternalStorageState");

                return mediaMounted.Equals(deviceStorageState);
            }
        }

        /// <summary>
        /// Divides by 1024³ and rounds with Math.Round's default round-half-to-even, so exactly 2.5
        /// GB becomes 2 and exactly 3.5 GB becomes 4.
        /// </summary>
        private static long ConvertBytesToGB(double bytes)
        {
            return (long) Math.Round(bytes / 1073741824);
        }
    }
}
