/*
 * Sets up the player profile screen for a player id. The profile is taken from the caller, or else
 * from the profile cache. The shown name is the profile's nickname, or a temporary nick made from
 * the id when there is no profile or its nickname is empty.
 */
using TorroLor.Clans.Model;
using TorroLor.Clans.Model.Helpers;
using TorroLor.Clans.Model.PlayerProfiles;
using UnityEngine;
using UnityEngine.UI;

namespace TorroLor.Clans.Controller.Fragments.Profile
{
    /// <summary>
    /// A player's profile; the clan entry and the profile may be missing.
    /// </summary>
    internal class ProfileFragment : Fragment
    {
        [SerializeField] private Text nameText = null;

        internal override FragmentKind Kind => FragmentKind.Player;

        internal string PlayerId { get; private set; }
        internal ClanUser User { get; private set; }
        internal IPlayerProfile Profile { get; private set; }

        internal void SetPlayer(string id, ClanUser user, IPlayerProfile profile)
        {
            PlayerId = id;
            User = user;
            // FragmentsController must already be set, which FragmentsController.Show does before
            // returning the fragment; the cache lookup can still give null.
            Profile = profile ?? FragmentsController.Core.State.ProfileCache.GetCachedPlayer(id);
            if (nameText != null)
            {
                // With no profile or an empty nickname, the name comes from
                // id.PlayerIdToTempNick(), so it still shows something.
                nameText.text = Profile != null && !string.IsNullOrEmpty(Profile.Nickname) ? Profile.Nickname : id.PlayerIdToTempNick();
            }
        }
    }
}
