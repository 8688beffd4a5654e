/*
 * Chooses which clan top list to show: Local, World or Recomendations.
 */
namespace TorroLor.Clans.Controller.Fragments.ClanTop
{
    internal enum TopType
    {
        Local,
        World,
        Recomendations
    }
}
