namespace TorroLor.Clans.Controller.Fragments.ClanEdit
{
    /// <summary>
    /// The fragment of the clan creation and edit screen; its content lives in its prefab.
    /// </summary>
    internal class ClanEditFragment : Fragment
    {
        internal override FragmentKind Kind => FragmentKind.ClanEdit;
    }
}
