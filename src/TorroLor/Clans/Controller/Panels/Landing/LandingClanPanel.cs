using TorroLor.Clans.Communication;
using TorroLor.Clans.Controller.Fragments;
using TorroLor.Clans.Model;
using TorroLor.Clans.Model.Helpers;
using TorroLor.Clans.Model.PlayerProfiles;
using TorroLor.Clans.View.LandingPanel;
using UnityEngine;
using UnityEngine.UI;

namespace TorroLor.Clans.Controller.Panels.Landing
{
    /// <summary>
    /// The clans main panel; it shows the clan event cards and the clan top button. While the
    /// player is in no clan it shows the no-clan view (the clan left or kicked from, and the
    /// button that creates a clan), or, while a join request waits, the view of that clan. The
    /// views follow the player's clan changes.
    /// </summary>
    internal class LandingClanPanel : ClanPanel
    {
        [SerializeField] private EventCardsContainer eventCards = null;
        [SerializeField] private NoClanViewsContainer noClanViews = null;
        [SerializeField] private RequestClanViewsContainer requestViews = null;
        [SerializeField] private Button createClanButton = null;
        [SerializeField] private Button topButton = null;

        protected override void Start()
        {
            base.Start();
            if (eventCards != null)
            {
                eventCards.Show(Core, Fragments);
            }
            createClanButton.onClick.AddListener(() => Fragments.Show(FragmentKind.ClanEdit));
            topButton.onClick.AddListener(() => Fragments.Show(FragmentKind.ClanTop));
            Core.State.OnClanChanged += OnClanChanged;
            OnClanChanged(Core.State.Clan);
        }

        private void OnDestroy()
        {
            Core.State.OnClanChanged -= OnClanChanged;
        }

        private void OnClanChanged(Clan clan)
        {
            IState state = Core.State;
            PredefinedIconsContainer clanIcons = Core.Settings.configuration.ClanIcons;
            bool requested = state.UserStatus == UserStatus.NoClan && clan != null;
            noClanViews.gameObject.SetActive(!state.IsUserInClan && !requested);
            requestViews.gameObject.SetActive(requested);
            IPlayerProfile kicker = state.ProfileCache.GetCachedPlayer(state.KickerId);
            noClanViews.playerName.text = state.Game != null ? state.Game.Nickname : null;
            noClanViews.kickerName.text = state.UserStatus != UserStatus.Kicked ? null : kicker != null ? kicker.Nickname : state.KickerId.PlayerIdToTempNick();
            noClanViews.clanName.text = state.ClanTitle;
            noClanViews.clanIcon.SetIcon(state.ClanIcon, clanIcons);
            requestViews.clanName.text = state.ClanTitle;
            requestViews.clanIcon.Show(state, clanIcons);
        }
    }
}
