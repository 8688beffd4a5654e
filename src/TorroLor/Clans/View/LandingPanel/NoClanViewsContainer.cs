/*
 * Holds inspector-assigned text fields and a clan icon view for a landing panel, with no behaviour
 * of its own.
 */
namespace TorroLor.Clans.View.LandingPanel
{
    using TorroLor.Clans.View.Icons;
    using UnityEngine;
    using UnityEngine.UI;

    internal class NoClanViewsContainer : MonoBehaviour
    {
        [SerializeField]
        internal Text playerName;

        [SerializeField]
        internal Text kickerName;

        [SerializeField]
        internal Text clanName;

        [SerializeField]
        internal PredefinedIconView clanIcon;
    }
}
