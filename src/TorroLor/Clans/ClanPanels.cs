/*
 * Editor-created asset holding inspector-assigned references to three clan panels: player
 * registration, landing and the fragments panel. Each is exposed read-only to code in the same
 * assembly, and an unassigned slot reads as null.
 */
using TorroLor.Clans.Controller.Panels.Fragments;
using TorroLor.Clans.Controller.Panels.Landing;
using TorroLor.Clans.Controller.Panels.PlayerRegister;
using UnityEngine;

namespace TorroLor.Clans
{
    [CreateAssetMenu(menuName = "TorroLor/Clans/Panels", fileName = nameof(ClanPanels), order = 6)]
    public class ClanPanels : ScriptableObject
    {
        [SerializeField] private PlayerRegisterClanPanel playerRegister;
        [SerializeField] private LandingClanPanel landing;
        [SerializeField] private FragmentsPanel fragmentsPanel;

        internal PlayerRegisterClanPanel PlayerRegister => playerRegister;
        internal LandingClanPanel Landing => landing;
        internal FragmentsPanel FragmentsPanel => fragmentsPanel;
    }
}
