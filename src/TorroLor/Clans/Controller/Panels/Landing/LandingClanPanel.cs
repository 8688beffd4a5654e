using TorroLor.Clans.Communication;
using UnityEngine;

namespace TorroLor.Clans.Controller.Panels.Landing
{
    /// <summary>
    /// The clans main panel; it shows the clan event cards.
    /// </summary>
    internal class LandingClanPanel : ClanPanel
    {
        [SerializeField] private EventCardsContainer eventCards = null;

        protected override void Start()
        {
            base.Start();
            if (eventCards != null)
            {
                eventCards.Show(Core, Fragments);
            }
        }
    }
}
