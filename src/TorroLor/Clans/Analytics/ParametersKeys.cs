/*
 * Analytics parameter names for clan events: the clan id and the clan name.
 */
namespace TorroLor.Clans.Analytics
{
    // ReSharper disable InconsistentNaming
    internal static class ParametersKeys
    {
        internal const string clanId = "clan_id";
        internal const string clanName = "clan_name";
    }
}
