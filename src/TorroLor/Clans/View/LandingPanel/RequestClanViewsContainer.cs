/*
 * Holds inspector-assigned references for a clan request panel: a name label, a clan icon
 * controller and a pull-to-refresh component, with no behaviour of its own.
 */
namespace TorroLor.Clans.View.LandingPanel
{
    using TorroLor.Clans.Components;
    using TorroLor.Clans.Controller.Common;
    using UnityEngine;
    using UnityEngine.UI;

    internal class RequestClanViewsContainer : MonoBehaviour
    {
        [SerializeField]
        internal Text clanName;

        [SerializeField]
        internal PlayerClanIconController clanIcon;

        [SerializeField]
        internal PullToRefresh pullToRefresh;
    }
}
