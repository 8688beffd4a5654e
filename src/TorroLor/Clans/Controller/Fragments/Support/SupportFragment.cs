namespace TorroLor.Clans.Controller.Fragments.Support
{
    /// <summary>
    /// The fragment of the clans support screen; its content lives in its prefab.
    /// </summary>
    internal class SupportFragment : Fragment
    {
        internal override FragmentKind Kind => FragmentKind.Support;
    }
}
