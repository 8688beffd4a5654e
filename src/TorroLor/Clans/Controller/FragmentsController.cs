/*
 * Creates and destroys the clan screens under one root transform. ShowPanel instantiates a panel
 * and injects the core and this controller into it. If the panel is a FragmentsPanel with a
 * content transform, later fragments go into that content instead of the root. Show looks up a
 * fragment prefab by kind, instantiates it and links it back to this controller. Close destroys a
 * fragment and closes the clans when the last counted fragment goes and no other kind of panel is
 * open. Every created object is tracked so Dispose can destroy all of them.
 */
using System.Collections.Generic;
using TorroLor.Clans.Controller.Fragments;
using TorroLor.Clans.Controller.Fragments.ClanInfo;
using TorroLor.Clans.Controller.Fragments.ClanJoinRequests;
using TorroLor.Clans.Controller.Fragments.Profile;
using TorroLor.Clans.Controller.Panels;
using TorroLor.Clans.Controller.Panels.Fragments;
using TorroLor.Clans.Model;
using TorroLor.Clans.Model.PlayerProfiles;
using TorroLor.GameCore;
using TorroLor.GameCore.Features.Notifications;
using UnityEngine;

namespace TorroLor.Clans.Controller
{
    /// <summary>
    /// The clan screens opened under one root: a panel, and the fragments put into the panel's
    /// content (or the root). Fragment prefabs come from the configuration's ClanFragments and
    /// ClanExternalFragments; a missing prefab shows nothing.
    /// </summary>
    internal class FragmentsController
    {
        /// <summary>
        /// Holds the panel and every fragment created here, so Dispose can destroy them. Close
        /// removes a fragment from it.
        /// </summary>
        private readonly List<GameObject> shown = new List<GameObject>();
        /// <summary>
        /// Parent for new fragments. It starts as the root and becomes the FragmentsPanel content
        /// once such a panel is shown.
        /// </summary>
        private RectTransform content;
        private ClanPanel panel;
        /// <summary>
        /// Counts fragments opened by Show and not yet closed. The panel is not counted.
        /// </summary>
        private int fragmentsCount;

        internal FragmentsController(ClanCore core, RectTransform root)
        {
            Core = core;
            Root = root;
            content = root;
        }

        internal ClanCore Core { get; private set; }
        internal ClanFullSettings Settings => Core.Settings;
        internal RectTransform Root { get; private set; }

        internal void ShowPanel(ClanPanel prefab)
        {
            if (prefab == null)
            {
                return;
            }
            panel = Object.Instantiate(prefab, Root, false);
            // Inject runs in the same call as Instantiate, before the panel's Start.
            // ClanPanel.Start reads Core, so this order matters.
            panel.Inject(Core, this);
            shown.Add(panel.gameObject);
            FragmentsPanel fragmentsPanel = panel as FragmentsPanel;
            // Any other panel type, or a FragmentsPanel with no content set, leaves fragments
            // parented to the root.
            if (fragmentsPanel != null && fragmentsPanel.Content != null)
            {
                content = fragmentsPanel.Content;
            }
        }

        internal Fragment Show(FragmentKind kind)
        {
            Fragment prefab = Prefab(kind);
            if (prefab == null)
            {
                Debug.LogWarning("No clan fragment for " + kind);
                return null;
            }
            // Parenting with worldPositionStays false keeps the prefab's local layout inside
            // content.
            Fragment fragment = Object.Instantiate(prefab, content, false);
            // Set before the fragment's Start. Its back button and ProfileFragment.SetPlayer both
            // use this reference.
            fragment.FragmentsController = this;
            // Only the join requests fragment needs the extra dependencies (profile icons, score
            // icon and the notifications feature), and it gets them right here.
            ClanJoinRequestsFragment joinRequests = fragment as ClanJoinRequestsFragment;
            if (joinRequests != null)
            {
                joinRequests.Inject(Core, Settings.configuration.ProfileIcons, Settings.scoreIcon,
                    BBGC.Features.GetFeature<NotificationsFeature>());
            }
            shown.Add(fragment.gameObject);
            fragmentsCount++;
            return fragment;
        }

        internal void ShowBattleEvent()
        {
            Show(FragmentKind.BattleEvent);
        }

        internal void ShowPlayerInfo(string id, ClanUser user, IPlayerProfile profile)
        {
            // The cast gives null when no prefab is configured or the prefab is another Fragment
            // type. In that case nothing is set up.
            ProfileFragment fragment = Show(FragmentKind.Player) as ProfileFragment;
            if (fragment != null)
            {
                fragment.SetPlayer(id, user, profile);
            }
        }

        internal void ShowClan(Clan clan)
        {
            ClanInfoFragment fragment = Show(FragmentKind.ClanInfo) as ClanInfoFragment;
            if (fragment != null)
            {
                fragment.Clan = clan;
            }
        }

        /// <summary>
        /// Closing the last fragment of a screen opened on a fragment closes the clans.
        /// </summary>
        internal void Close(Fragment fragment)
        {
            shown.Remove(fragment.gameObject);
            Object.Destroy(fragment.gameObject);
            // Example: a screen opened on one fragment, with no panel or with a FragmentsPanel,
            // has a count of 1. Closing it brings the count to 0 and closes the clans. Under a
            // LandingClanPanel the count still drops, but the landing panel stays open.
            if (--fragmentsCount <= 0 && (panel == null || panel is FragmentsPanel))
            {
                Core.Close();
            }
        }

        internal void Dispose()
        {
            foreach (GameObject gameObject in shown)
            {
                // Unity objects that were already destroyed compare equal to null, so they are
                // skipped.
                if (gameObject != null)
                {
                    Object.Destroy(gameObject);
                }
            }
            shown.Clear();
        }

        private Fragment Prefab(FragmentKind kind)
        {
            ClanFragments fragments = Settings.configuration.Fragments;
            // The battle event prefab comes from ExternalFragments, so it is found even when the
            // ClanFragments configuration is missing.
            if (kind == FragmentKind.BattleEvent)
            {
                ClanExternalFragments external = Settings.configuration.ExternalFragments;
                return external != null ? external.BattleEvent : null;
            }
            if (fragments == null)
            {
                return null;
            }
            switch (kind)
            {
                case FragmentKind.ClanEdit:
                    return fragments.ClanEdit;
                case FragmentKind.Player:
                    return fragments.Profile;
                case FragmentKind.PlayerEdit:
                    return fragments.ProfileEdit;
                case FragmentKind.ClanInfo:
                    return fragments.ClanInfo;
                case FragmentKind.ClanTop:
                    return fragments.ClanTop;
                case FragmentKind.ClanJoinRequests:
                    return fragments.ClanJoinRequests;
                case FragmentKind.Invites:
                    return fragments.Invites;
                case FragmentKind.Support:
                    return fragments.Support;
                default:
                    // Kinds with no mapping give null, and Show then logs a warning and returns
                    // null.
                    return null;
            }
        }
    }
}
