/*
 * The user's relation to a clan, including kicked, left and disbanded.
 */
namespace TorroLor.Clans.Model
{
    internal enum UserStatus
    {
        InClan,
        Kicked,
        Left,
        NoClan,
        ClanDisbanded
    }
}
