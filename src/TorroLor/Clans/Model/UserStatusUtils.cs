/*
 * Tells whether a user status means membership in a clan.
 */
namespace TorroLor.Clans.Model
{
    internal static class UserStatusUtils
    {
        internal static bool InClan(UserStatus status)
        {
            return status == UserStatus.InClan;
        }
    }
}
