/*
 * Clan membership roles, with None as the zero default.
 */
namespace TorroLor.Clans.Model
{
    internal enum ClanRole
    {
        None,
        Member,
        Moderator,
        Administrator
    }
}
