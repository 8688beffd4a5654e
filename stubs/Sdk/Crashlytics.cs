// Stand-in for Fabric's Crashlytics Unity plugin (crash reporting; no service here): calls are accepted and dropped.
namespace Fabric.Crashlytics
{
    public static class Crashlytics
    {
        public static void Log(string message) { }
        public static void SetUserIdentifier(string identifier) { }
        public static void SetKeyValue(string key, string value) { }
    }
}
