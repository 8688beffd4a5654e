/*
 * Identifies each fragment the clan screens can show, from clan editing through to the battle
 * event.
 */
namespace TorroLor.Clans.Controller.Fragments
{
    public enum FragmentKind
    {
        ClanEdit,
        Player,
        PlayerEdit,
        ClanInfo,
        ClanTop,
        ClanJoinRequests,
        Invites,
        Support,
        BattleEvent
    }
}
