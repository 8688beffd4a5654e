/*
 * Base behaviour for cards shown in an events container. Inject stores the container, core,
 * settings and fragments controller, then calls OnInjectFinish, so subclasses set up only after
 * those are filled. Destroying the card marks it disposed and drops error subscribers. Removal and
 * error reporting go through DestroyCard and ShowError.
 */
namespace TorroLor.Clans.View.Events
{
    using TorroLor.Clans.Communication;
    using TorroLor.Clans.Controller;
    using TorroLor.Clans.Controller.Fragments;
    using TorroLor.Clans.Events;
    using UnityEngine;

    public abstract class EventCard : MonoBehaviour
    {
        private EventCardsContainer cardsContainer;
        private bool disposed;

        protected EventCard()
        {
        }

        /// <summary>
        /// Handlers receive a block that repeats the failed action.
        /// </summary>
        internal event Block<Block> OnError;

        internal FragmentsController FragmentsController { get; private set; }

        protected ClanCore Core { get; private set; }

        protected ClanFullSettings Settings { get; private set; }

        protected bool Disposed
        {
            get
            {
                return this.disposed;
            }
        }

        internal void Inject(EventCardsContainer cardsContainer, ClanCore core, ClanFullSettings settings, FragmentsController fragmentsController)
        {
            this.cardsContainer = cardsContainer;
            this.Core = core;
            this.Settings = settings;
            this.FragmentsController = fragmentsController;

            this.OnInjectFinish();
        }

        protected virtual void Awake()
        {
        }

        protected virtual void OnDestroy()
        {
            this.disposed = true;
            // Drops all error subscribers so nothing outside keeps calling into a destroyed card.
            this.OnError = null;
        }

        /// <summary>
        /// The disposed guard stops a second destroy; the current card is removed through the
        /// container, and any other card by destroying its game object.
        /// </summary>
        protected void DestroyCard()
        {
            if (this.disposed)
            {
                return;
            }

            if (this.cardsContainer.IsCurrentCard(this))
            {
                this.cardsContainer.DestroyCurrentCard();
            }
            else
            {
                Destroy(this.gameObject);
            }
        }

        protected void ShowError(Block repeatBlock)
        {
            // Hands the retry block to whatever is subscribed to OnError.
            DelegateUtils.SafeInvoke(this.OnError, repeatBlock);
        }

        protected virtual void OnInjectFinish()
        {
        }

        internal abstract void ExternalCheck();

        internal abstract bool UpdateCardWithEvent(ClanEvent e);
    }
}
