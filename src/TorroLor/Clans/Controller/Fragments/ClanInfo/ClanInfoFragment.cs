using System.Collections.Generic;
using TorroLor.Clans.Model;
using TorroLor.Clans.Model.PlayerProfiles;
using UnityEngine;
using UnityEngine.UI;

namespace TorroLor.Clans.Controller.Fragments.ClanInfo
{
    /// <summary>
    /// A clan with its members: the given clan, or else the player's. The clan and the members'
    /// profiles are loaded before the list is filled. While the player is in no clan, a clan
    /// offers joining it; the player's own clan offers leaving it, and editing it to its
    /// administrator. After joining or leaving the clan is loaded again.
    /// </summary>
    internal class ClanInfoFragment : Fragment
    {
        [SerializeField] private UsersListController usersList = null;
        [SerializeField] private Text title = null;
        [SerializeField] private Button joinButton = null;
        [SerializeField] private Button leaveButton = null;
        [SerializeField] private Button editButton = null;

        internal override FragmentKind Kind => FragmentKind.ClanInfo;

        internal Clan Clan { get; set; }

        protected override void Start()
        {
            base.Start();
            ClanFullSettings settings = FragmentsController.Settings;
            usersList.Inject(FragmentsController.Core, settings.configuration.ProfileIcons, settings.scoreIcon,
                settings.subscriptionSprites, this);
            ClanCore core = FragmentsController.Core;
            joinButton.onClick.AddListener(() => core.JoinClan(Clan.Id, Load, OnLoadFailed));
            leaveButton.onClick.AddListener(() => core.LeaveClan(Load, OnLoadFailed));
            editButton.onClick.AddListener(() => FragmentsController.Show(FragmentKind.ClanEdit));
            Load();
        }

        internal void OnUserSelected(ClanUser user, IPlayerProfile profile, Vector2 position, Camera camera)
        {
            FragmentsController.ShowPlayerInfo(user.Id, user, profile);
        }

        private void Load()
        {
            IState state = FragmentsController.Core.State;
            Clan clan = Clan ?? state.Clan;
            if (clan == null)
            {
                return;
            }
            state.ClanCache.LoadClanAsync(clan.Id, true, (loaded) =>
            {
                if (Disposed)
                {
                    return;
                }
                Clan = loaded;
                if (title != null)
                {
                    title.text = loaded.Title;
                }
                bool own = state.IsUserClan(loaded);
                joinButton.gameObject.SetActive(!state.IsUserInClan);
                leaveButton.gameObject.SetActive(own);
                editButton.gameObject.SetActive(own && state.User != null && state.User.Role.IsAdministrator());
                var users = new List<ClanUser>(loaded.Users);
                state.ProfileCache.LoadPlayersAsync(users.ConvertAll(user => user.Id), () =>
                {
                    if (!Disposed)
                    {
                        usersList.Users = users;
                    }
                }, OnLoadFailed);
            }, OnLoadFailed);
        }

        private void OnLoadFailed(long errorCode, string message)
        {
            Debug.LogFormat("ClanInfo load failed: {0}; {1}", errorCode, message);
            if (!Disposed)
            {
                ShowError(Load);
            }
        }
    }
}
