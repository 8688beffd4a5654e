/*
 * Shows the clan battle card and keeps it in step with the battle event. Show stores the core and
 * fragments, subscribes to the battle's synchronization and tries to build the card. A card is
 * built only when events settings exist, support the battle event type and name a prefab. A card
 * that rejects the event is destroyed at once. Later synchronizations rebuild a missing card or
 * let an existing one re-check itself.
 */
using TorroLor.Clans.Controller;
using TorroLor.Clans.Events;
using TorroLor.Clans.Events.ClanBattle;
using TorroLor.Clans.View.Events;
using UnityEngine;

namespace TorroLor.Clans.Communication
{
    /// <summary>
    /// Holds the card of the clan battle, when the events settings enable it. A card that
    /// closes itself is replaced after the next battle synchronization.
    /// </summary>
    internal class EventCardsContainer : MonoBehaviour
    {
        [SerializeField] private RectTransform content = null;

        private ClanCore core;
        private FragmentsController fragments;
        private BattleEvent battleEvent;
        private EventCard currentCard;

        internal void Show(ClanCore core, FragmentsController fragments)
        {
            this.core = core;
            this.fragments = fragments;
            battleEvent = core.State.EventsCore.BattleEvent;
            // The handler stays subscribed until OnDestroy, so every later synchronization reaches
            // this container.
            battleEvent.OnSynchronizeFinished += OnSynchronized;
            CreateCard();
        }

        internal bool IsCurrentCard(EventCard card)
        {
            return card != null && card == currentCard;
        }

        internal void DestroyCurrentCard()
        {
            if (currentCard != null)
            {
                Destroy(currentCard.gameObject);
            }
            currentCard = null;
        }

        private void CreateCard()
        {
            ClanEventsSettings settings = core.Settings.configuration.EventsSettings;
            if (settings == null || !settings.IsEventSupported(battleEvent.EventType) || settings.BattleEventCard == null)
            {
                return;
            }
            // The card goes under content, or under this object when content is unset; false keeps
            // the prefab's local layout.
            currentCard = Instantiate(settings.BattleEventCard, content != null ? content : transform, false);
            currentCard.Inject(this, core, core.Settings, fragments);
            if (!currentCard.UpdateCardWithEvent(battleEvent))
            {
                // currentCard becomes null here, so the next synchronization attempts creation
                // again.
                DestroyCurrentCard();
            }
        }

        private void OnSynchronized()
        {
            if (currentCard == null)
            {
                CreateCard();
            }
            else
            {
                currentCard.ExternalCheck();
            }
        }

        private void OnDestroy()
        {
            // battleEvent is null when Show never ran, and then there is nothing to unsubscribe.
            if (battleEvent != null)
            {
                battleEvent.OnSynchronizeFinished -= OnSynchronized;
            }
        }
    }
}
