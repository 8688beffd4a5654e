namespace TorroLor.Clans.Model
{
    internal static class ClanRoleExtensions
    {
        /// <summary>
        /// Any role but None; a join request has the role None.
        /// </summary>
        internal static bool IsClanMember(this ClanRole role)
        {
            return role != ClanRole.None;
        }

        internal static bool IsAdministrator(this ClanRole role)
        {
            return role == ClanRole.Administrator;
        }

        internal static bool IsModerator(this ClanRole role)
        {
            return role == ClanRole.Moderator;
        }
    }
}
