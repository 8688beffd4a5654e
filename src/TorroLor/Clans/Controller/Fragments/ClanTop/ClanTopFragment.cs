namespace TorroLor.Clans.Controller.Fragments.ClanTop
{
    /// <summary>
    /// The fragment of the clan top screen; its content lives in its prefab.
    /// </summary>
    internal class ClanTopFragment : Fragment
    {
        internal override FragmentKind Kind => FragmentKind.ClanTop;
    }
}
