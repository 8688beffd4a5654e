/*
 * Gives static entry points for Android platform actions through Unity's Java bridge: sharing
 * text, sending mail, opening store pages, URLs and other apps, checking whether an app handles a
 * URL scheme, and reading the OS version. Each public method forwards to a private Invoke method.
 * That method gets the current activity from UnityPlayer, builds an android.content.Intent and
 * calls startActivity. Java objects are released with Dispose. The open helpers fall back: a
 * scheme that no app handles leads to the store page, and a failing URL leads to the given link.
 */
using UnityEngine;
namespace TorroLor.Utils
{
	public static class NativeUtils
	{
		// android
		static void InvokeShareUrl (string url, string textShare, string caption, string image)
		{
			AndroidJavaClass intentClass = new AndroidJavaClass ("android.content.Intent");
			AndroidJavaObject intentObject = new AndroidJavaObject ("android.content.Intent");
			intentObject.Call <AndroidJavaObject> ("setAction", intentClass.GetStatic <string> ("ACTION_SEND"));
			intentObject.Call <AndroidJavaObject> ("setType", "text/plain");

			// The shared text is textShare and url joined by one space, so "Look" and "u" become
			// "Look u".
			intentObject.Call <AndroidJavaObject> ("putExtra", intentClass.GetStatic <string> ("EXTRA_TEXT"), string.Format("{0} {1}", textShare, url));

			AndroidJavaClass jclass = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = jclass.GetStatic <AndroidJavaObject> ("currentActivity");
			// createChooser wraps the intent so the user picks the receiving app, with caption as
			// the chooser title.
			currentActivity.Call ("startActivity", intentClass.CallStatic <AndroidJavaObject> ("createChooser", intentObject, caption));
			currentActivity.Dispose ();
			intentObject.Dispose ();
			jclass.Dispose ();
			intentClass.Dispose ();
		}

		static void InvokeOpenStore (string storeId)
		{
			AndroidJavaClass jclass = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaClass intentClass = new AndroidJavaClass ("android.content.Intent");
			AndroidJavaClass uriClass = new AndroidJavaClass ("android.net.Uri");
			AndroidJavaObject currentActivity = jclass.GetStatic <AndroidJavaObject> ("currentActivity");
			// Opens the developer page for storeId with ACTION_VIEW over an http store address.
			AndroidJavaObject intent = new AndroidJavaObject ("android.content.Intent", intentClass.GetStatic <string> ("ACTION_VIEW"), uriClass.CallStatic <AndroidJavaObject> ("parse", string.Format ("http://play.google.com/store/apps/dev?id={0}", storeId)));
			currentActivity.Call ("startActivity", intent);
			jclass.Dispose ();
			intentClass.Dispose ();
			uriClass.Dispose ();
			currentActivity.Dispose ();
			intent.Dispose ();
		}

		static string InvokeGetOSVersion()
		{
			string androidJOSVersion = "";

			using (var version = new AndroidJavaClass ("android.os.Build$VERSION")) 
				androidJOSVersion = version.GetStatic<string> ("RELEASE");

			return androidJOSVersion;
		}

		static void InvokeSendEmail (string mail, string subject, string text)
		{
			AndroidJavaClass javaClass = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = javaClass.GetStatic <AndroidJavaObject> ("currentActivity");
			AndroidJavaClass intentClass = new AndroidJavaClass ("android.content.Intent");
			AndroidJavaObject intentObject = CreateEmailIntent (mail, subject, text);
			// The chooser is given a null title; intentObject comes from CreateEmailIntent and is
			// disposed here by its caller.
			activity.Call ("startActivity", intentClass.CallStatic <AndroidJavaObject> ("createChooser", intentObject, null));
			javaClass.Dispose ();
			activity.Dispose ();
			intentClass.Dispose ();
			intentObject.Dispose ();
		}

		static AndroidJavaObject CreateEmailIntent (string mail, string subject, string text)
		{
			AndroidJavaClass intentClass = new AndroidJavaClass ("android.content.Intent");
			AndroidJavaClass uriClass = new AndroidJavaClass ("android.net.Uri");
			// ACTION_SENDTO with a mailto: URI limits handlers to mail apps and pre-fills the
			// recipient.
			AndroidJavaObject intentObject = new AndroidJavaObject ("android.content.Intent", intentClass.GetStatic<string> ("ACTION_SENDTO"));
			AndroidJavaObject uri = uriClass.CallStatic <AndroidJavaObject> ("parse", string.Format ("mailto:{0}", mail));

			intentObject.Call <AndroidJavaObject> ("setData", uri);
			intentObject.Call <AndroidJavaObject> ("putExtra", intentClass.GetStatic <string> ("EXTRA_SUBJECT"), subject);
			// The subject extra is always added; the body is added only when text is not null.
			if (text != null)
				intentObject.Call <AndroidJavaObject> ("putExtra", intentClass.GetStatic <string> ("EXTRA_TEXT"), text);
			uri.Dispose ();
			intentClass.Dispose ();
			return intentObject;
		}

		/// <summary>
		/// Returns whether at least one activity can handle a VIEW intent for urlScheme, by
		/// querying the package manager with no flags; a null scheme returns false before any Java
		/// call.
		/// </summary>
		static bool InvokeIsApplicationInstalled (string urlScheme)
		{
			if (urlScheme == null)
				return false;
			AndroidJavaClass jclass = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			var currentActivity = jclass.GetStatic <AndroidJavaObject> ("currentActivity");
			bool isInstalled = false;

			using (AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent", ("android.intent.action.VIEW")))
			{
				AndroidJavaClass uriClass = new AndroidJavaClass ("android.net.Uri");
				intentObject.Call<AndroidJavaObject>("setData", uriClass.CallStatic <AndroidJavaObject> ("parse", urlScheme));
				uriClass.Dispose ();
				var packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");
				var listObject = packageManager.Call<AndroidJavaObject>("queryIntentActivities", intentObject, 0);
				isInstalled = !listObject.Call<bool>("isEmpty");
			}
			jclass.Dispose ();
			currentActivity.Dispose ();
			return isInstalled;
		}

		static void InvokeOpenApplication (string urlscheme, string link)
		{
			// A false result means the scheme was null or no app handles it; the store page for
			// link is opened instead, while Java exceptions still propagate.
			if (!TryOpenByUrlScheme (urlscheme)) {
				OpenApplicationWithAppId (link);
			}
		}

		static void InvokeOpenUrl(string urlScheme, string link)
        {
			// The bool result is ignored here.
			TryOpenByUrl(urlScheme, link);
		}

        static void InvokeOpenApplicationStore (string link)
		{
			OpenApplicationWithAppId (link);
		}

        static void InvokeOpenRate (RateData rateData)
		{
			// Only rateData.appId is used, as the id for the store page.
			OpenApplicationWithAppId (rateData.appId);
		}

		static void InvokeOpenNotificationSettings()
		{
		}

		/// <summary>
		/// Resolves the first activity that handles urlScheme and launches that app through an
		/// explicit MAIN/LAUNCHER intent aimed at the package and activity name found, rather than
		/// delivering the URL itself. Returns false when the scheme is null or nothing matches.
		/// </summary>
		static bool TryOpenByUrlScheme (string urlScheme)
		{
			if (urlScheme == null)
				return false;
            AndroidJavaClass jclass = null;
            AndroidJavaObject currentActivity = null;
            AndroidJavaObject launchIntent = null;
            try
			{
				jclass = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
				currentActivity = jclass.GetStatic<AndroidJavaObject>("currentActivity");
				launchIntent = new AndroidJavaObject("android.content.Intent", ("android.intent.action.VIEW"));
			
				AndroidJavaClass uriClass = new AndroidJavaClass ("android.net.Uri");
				launchIntent.Call<AndroidJavaObject>("setData", uriClass.CallStatic <AndroidJavaObject> ("parse", urlScheme));
				uriClass.Dispose ();

				var packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");
				var listObject = packageManager.Call<AndroidJavaObject>("queryIntentActivities", launchIntent, 0);
				// The finally block still disposes the bridge objects on this early return.
				if (listObject.Call<bool>("isEmpty"))
					return false;

				var topApp = listObject.Call<AndroidJavaObject>("get", new object[] { 0 });
				var activityInfo = topApp.Get<AndroidJavaObject>("activityInfo");
				var appInfo = activityInfo.Get<AndroidJavaObject>("applicationInfo");
				string packageName = appInfo.Get<string>("packageName");
				AndroidJavaObject activityName = activityInfo.Get<AndroidJavaObject>("name");

				AndroidJavaObject componentName = new AndroidJavaObject("android.content.ComponentName", packageName, activityName);

				// The resolve intent is released before the variable is reused, so the finally
				// block disposes only the launch intent.
				launchIntent.Dispose ();
				launchIntent = new AndroidJavaObject("android.content.Intent", ("android.intent.action.MAIN"));
				launchIntent.Call<AndroidJavaObject>("addCategory", "android.intent.category.LAUNCHER");
				launchIntent.Call<AndroidJavaObject>("setFlags", 270532608); // Intent.FLAG_ACTIVITY_NEW_TASK | Intent.FLAG_ACTIVITY_RESET_TASK_IF_NEEDED
				launchIntent.Call<AndroidJavaObject>("setComponent", componentName);

				currentActivity.Call("startActivity", launchIntent);
				return true;

			}
			finally
			{
				if (launchIntent != null)
					launchIntent.Dispose();

				if(jclass != null)
					jclass.Dispose();
				
				if (currentActivity != null)
					currentActivity.Dispose();
			}
		}

		/// <summary>
		/// Tries to view urlScheme as a URI; if startActivity throws AndroidJavaException, views
		/// link instead. Returns true on both paths and false only for a null urlScheme; an
		/// exception from the fallback propagates.
		/// </summary>
		static bool TryOpenByUrl (string urlScheme, string link)
		{
			if (urlScheme == null)
				return false;
            AndroidJavaClass jclass = null;
            AndroidJavaObject currentActivity = null;
            AndroidJavaObject launchIntent = null;
            jclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            currentActivity = jclass.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
			try
			{
				launchIntent = new AndroidJavaObject("android.content.Intent", ("android.intent.action.VIEW"), uriClass.CallStatic <AndroidJavaObject> ("parse", urlScheme));
				currentActivity.Call("startActivity", launchIntent);
				return true;
			}
			catch (AndroidJavaException)
			{
				launchIntent = new AndroidJavaObject("android.content.Intent", ("android.intent.action.VIEW"), uriClass.CallStatic <AndroidJavaObject> ("parse", link));
				currentActivity.Call("startActivity", launchIntent);
				return true;
			}
			finally
			{
				if (launchIntent != null)
					launchIntent.Dispose();

				if(jclass != null)
					jclass.Dispose();
				
				if (currentActivity != null)
					currentActivity.Dispose();
			}
		}

		/// <summary>
		/// Opens the store listing for appId through the market: scheme first. When no activity
		/// accepts it (AndroidJavaException), opens the http details page for the same id, which a
		/// browser can handle.
		/// </summary>
		static void OpenApplicationWithAppId (string appId)
		{
			AndroidJavaClass jclass = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = jclass.GetStatic <AndroidJavaObject> ("currentActivity");
			AndroidJavaClass uriClass = new AndroidJavaClass ("android.net.Uri");
			AndroidJavaObject launchIntent = null;
			try
			{
				launchIntent = new AndroidJavaObject("android.content.Intent", ("android.intent.action.VIEW"), uriClass.CallStatic<AndroidJavaObject>("parse", string.Format("market://details?id={0}", appId)));
				currentActivity.Call("startActivity", launchIntent);
				return;
			}
			catch (AndroidJavaException)
			{
				launchIntent = new AndroidJavaObject("android.content.Intent", ("android.intent.action.VIEW"), uriClass.CallStatic<AndroidJavaObject>("parse", string.Format("http://play.google.com/store/apps/details?id={0}", appId)));
				currentActivity.Call("startActivity", launchIntent);
				return;
			}
			finally
			{
				// Runs on both return paths, so every bridge object created above is released.
				jclass.Dispose ();
				currentActivity.Dispose();
				uriClass.Dispose();
				if (launchIntent != null)
					launchIntent.Dispose();
			}
		}
		// endandroid

		public static void ShareUrl(string url, string textShare, string caption, string image)
		{
			InvokeShareUrl (url, textShare, caption, image);
		}

		public static void OpenStore (string storeId)
		{
			InvokeOpenStore (storeId);
		}

		public static string GetOSVersion()
		{
			return InvokeGetOSVersion();
		}

		public static void OpenImage ()
		{
		}

		public static void SendEmail (string mail, string subject, string text)
		{
			InvokeSendEmail (mail, subject, text);
        }

        public static bool IsApplicationInstalled(string urlscheme)
        {
			return InvokeIsApplicationInstalled (urlscheme);
		}

		public static void OpenApplication(string urlscheme, string link)
		{
			InvokeOpenApplication (urlscheme, link);
		}

		public static void OpenUrl(string urlscheme, string link)
		{
			InvokeOpenUrl (urlscheme, link);
		}

		public static void OpenApplicationStore(string link)
		{
			InvokeOpenApplicationStore (link);
		}

		public static void OpenRate(RateData rateData)
		{
			InvokeOpenRate (rateData);
		}

		public static void OpenNotificationSettings()
		{
			InvokeOpenNotificationSettings ();
		}
	}
}
