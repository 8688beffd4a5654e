/*
 * Read-only view of a player's profile that PlayerProfileCache stores and returns.
 */
namespace TorroLor.Clans.Model.PlayerProfiles
{
    internal interface IPlayerProfile
    {
        string Id { get; }
        string Nickname { get; }
        long WeeklyScore { get; }
        Icon Icon { get; }
        string SubscriptionId { get; }
    }
}
