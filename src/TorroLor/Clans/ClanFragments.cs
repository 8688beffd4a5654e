/*
 * Editor-created asset, listed under TorroLor/Clans in the Create menu, that holds
 * inspector-assigned references to eight fragment objects. Each reference is exposed through a
 * read-only internal property.
 */
using TorroLor.Clans.Controller.Fragments.ClanEdit;
using TorroLor.Clans.Controller.Fragments.ClanInfo;
using TorroLor.Clans.Controller.Fragments.ClanJoinRequests;
using TorroLor.Clans.Controller.Fragments.ClanTop;
using TorroLor.Clans.Controller.Fragments.Invites;
using TorroLor.Clans.Controller.Fragments.Profile;
using TorroLor.Clans.Controller.Fragments.Support;
using UnityEngine;

namespace TorroLor.Clans
{
    [CreateAssetMenu(menuName = "TorroLor/Clans/Fragments", fileName = nameof(ClanFragments), order = 7)]
    public class ClanFragments : ScriptableObject
    {
        /// <summary>
        /// Nothing in this class assigns these fields. An unassigned slot reads back as null
        /// through its property, so every slot must be filled on the asset.
        /// </summary>
        [SerializeField] private ClanEditFragment clanEdit;
        [SerializeField] private ProfileFragment profile;
        [SerializeField] private ProfileEditFragment profileEdit;
        [SerializeField] private ClanInfoFragment clanInfo;
        [SerializeField] private ClanTopFragment clanTop;
        [SerializeField] private ClanJoinRequestsFragment clanJoinRequests;
        [SerializeField] private InvitesFragment invites;
        [SerializeField] private SupportFragment support;
        
        internal ClanEditFragment ClanEdit => clanEdit;
        internal ProfileFragment Profile => profile;
        internal ProfileEditFragment ProfileEdit => profileEdit;
        internal ClanInfoFragment ClanInfo => clanInfo;
        internal ClanTopFragment ClanTop => clanTop;
        internal ClanJoinRequestsFragment ClanJoinRequests => clanJoinRequests;
        internal InvitesFragment Invites => invites;
        internal SupportFragment Support => support;
    }
}
