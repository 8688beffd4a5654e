/*
 * Inspector asset that switches clan events on and holds the battle event card. IsEventSupported
 * returns the battle flag for the battle type and false for every other type.
 */
using TorroLor.Clans.View.Events;
using UnityEngine;

namespace TorroLor.Clans.Events
{
    [CreateAssetMenu(menuName = "TorroLor/Clans/Events settings", fileName = nameof(ClanEventsSettings))]
    public class ClanEventsSettings : ScriptableObject
    {
        [SerializeField] private bool battleEventEnabled;
        [SerializeField] private BattleEventCard battleEventCard;

        public bool BattleEventEnabled => battleEventEnabled;
        /// <summary>
        /// The card is exposed as its base EventCard type.
        /// </summary>
        public EventCard BattleEventCard => battleEventCard;

        internal bool IsEventSupported(EventType eventType)
        {
            switch (eventType)
            {
                case EventType.Battle:
                    return battleEventEnabled;
                default:
                    return false;
            }
        }
    }
}
