namespace TorroLor.Clans.Controller.Fragments.Invites
{
    /// <summary>
    /// The fragment of the friend invites screen; its content lives in its prefab.
    /// </summary>
    internal class InvitesFragment : Fragment
    {
        internal override FragmentKind Kind => FragmentKind.Invites;
    }
}
