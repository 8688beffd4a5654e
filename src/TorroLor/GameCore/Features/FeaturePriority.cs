/*
 * Integer priority for each core feature, numbered one after another from Localization at 0 to
 * Save at 18. This gives every feature its own distinct value.
 */
namespace TorroLor.GameCore.Features
{
    internal enum FeaturePriority
    {
        Localization = 0,
        JellyB = 1,
        Alerts = 2,
        Notifications = 3,
        BackPress = 4,
        Emulator = 5,
        Chronometer = 6,
        RENRIREN = 7,
        RENRIRENFiles = 8,
        CoreDefaults = 9,
        GDPR = 10,
        AppUpdate = 11,
        RateFeature = 12,
        Ads = 13,
        Referals = 14,
        GameServer = 15,
        CysaNia = 16,
        Clans = 17,
        Save = 18
    }
}
