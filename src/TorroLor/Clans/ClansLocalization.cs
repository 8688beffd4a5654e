using TorroLor.GameCore.Features.Localization;

namespace TorroLor.Clans
{
    /// <summary>
    /// Clan texts through the localizator of the clan configuration; without one the key itself
    /// is the text.
    /// </summary>
    internal static class ClansLocalization
    {
        internal static Localizator Localizator { get; set; }

        internal static string Get(string key)
        {
            return Localizator != null ? Localizator.Get(key) : key;
        }

        internal static string Get(string key, long count)
        {
            return Localizator != null ? Localizator.Get(key, count) : key;
        }
    }
}
