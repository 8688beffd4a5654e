using TorroLor.Clans.Events;
using TorroLor.Clans.Model;
using TorroLor.GameCore.Features.Localization;
using UnityEngine;

namespace TorroLor.Clans
{
    /// <summary>
    /// The clans settings set in the inspector: the clans server address, the prefabs of the
    /// clan screens, the icon sets and the localizator of the clan texts.
    /// </summary>
    [System.Serializable]
    public class ClanConfiguration
    {
        [SerializeField] private string serverUrl;
        [SerializeField] private ClanPanels panels;
        [SerializeField] private ClanFragments fragments;
        [SerializeField] private ClanExternalFragments externalFragments;
        [SerializeField] private ClanEventsSettings eventsSettings;
        [SerializeField] private PredefinedIconsContainer clanIcons;
        [SerializeField] private PredefinedIconsContainer profileIcons;
        [SerializeField] private Localizator localizator;

        internal string ServerUrl => serverUrl;
        internal ClanPanels Panels => panels;
        internal ClanFragments Fragments => fragments;
        internal ClanExternalFragments ExternalFragments => externalFragments;
        internal ClanEventsSettings EventsSettings => eventsSettings;
        internal PredefinedIconsContainer ClanIcons => clanIcons;
        internal PredefinedIconsContainer ProfileIcons => profileIcons;
        internal Localizator Localizator => localizator;
    }
}
