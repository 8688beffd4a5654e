namespace TorroLor.Clans.Controller.Fragments.Profile
{
    /// <summary>
    /// The fragment of the player's profile edit screen; its content lives in its prefab.
    /// </summary>
    internal class ProfileEditFragment : Fragment
    {
        internal override FragmentKind Kind => FragmentKind.PlayerEdit;
    }
}
