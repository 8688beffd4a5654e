/*
 * Opens at most one promotional alert at a time on the game scene, choosing the subscription bonus
 * first, then the lucky bonus, then the bathyscaphe offer. Changes in any of these, and the
 * closing of all screens, are merged into one stream that runs the same check. The check only goes
 * on once the session has lasted long enough and nothing else covers the scene. Each check method
 * only records its choice in showState; ShowScreen opens the chosen screen and puts showState back
 * to None.
 */
#region Usings

using TorroLor;
using DrasaRa.Bathyscapher.Model.Core;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.BathyscapheOffer;
using DrasaRa.Bathyscapher.Model.Gaming.LuckyBonus;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;
using DrasaRa.Bathyscapher.Model.Shoping;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using UniRx;
using UnityEngine;
using Zenject;

#endregion

namespace DrasaRa.Bathyscapher.Presentation.Game
{
    public class OffersGameSceneController : MonoBehaviour
    {
        private ISubscriptionModule subscriptionModule;

        private GameConfiguration config;

        private ScreenSystem screenSystem;

        private IGamingManager gamingManager;
        
        private ShowState showState;

        private GlobalDiscreteTimer globalDiscreteTimer;

        /// <summary>
        /// Which alert the current check picked; None means nothing is pending.
        /// </summary>
        private enum ShowState
        {
            None, Subs, LuckyBonus, BathyscapheOffer
        }

        [Inject]
        private void Inject(GameConfiguration config, IShopingManager shopingManager, IGamingManager gamingManager, ScreenSystem screenSystem, GlobalDiscreteTimer globalDiscreteTimer)
        {
            subscriptionModule = shopingManager.State.SubscriptionModule;
            this.config = config;
            this.gamingManager = gamingManager;
            this.screenSystem = screenSystem;
            this.globalDiscreteTimer = globalDiscreteTimer;
        }
        
        private void Awake()
        {
            // Each stream is mapped to Null so that all four have the same element type for Merge;
            // the merged subscription ends with this component.
            Observable.Merge(subscriptionModule.OnChangeBonus, 
                gamingManager.State.Journey.LuckyBonusProcessor.CurrentLuckyBonusChanged.Select(_ => (Null) null),
                gamingManager.State.Journey.BathyscapheOfferProcessor.OnActiveOfferChanged.Select(_ => (Null) null),
                screenSystem.OnAllScreenClosed).Subscribe(CheckOffersScreens).AddTo(this);

            // Runs once at start because the streams only report later changes.
            CheckOffersScreens();
        }

        private void CheckOffersScreens(Null @null = null)
        {
            // Skips while another screen or the teleport is shown; when the screens close,
            // OnAllScreenClosed runs the check again.
            if(showState != ShowState.None || screenSystem.IsHasAnyScreen || gamingManager.TeleportIsShow)
                return;
            
            // No alert appears before config.data.alertOfferSessionTime; for example, with a
            // threshold of 120 and a session time of 90, nothing shows.
            if(gamingManager.State.CurrentSessionTime < config.data.alertOfferSessionTime)
                return;
            
            // Each later check runs only if the earlier ones chose nothing, which sets the
            // priority order.
            CheckSubscription();

            if(showState == ShowState.None)
                CheckLuckyBonus();

            if(showState == ShowState.None)
                CheckBathyscapheOffer();

            if(showState != ShowState.None)
                ShowScreen();
        }

        private void CheckSubscription()
        {
            // Only an active bonus that the user has not yet been notified of qualifies; the
            // IsUserNotified flags are owned by the model.
            if (!subscriptionModule.BonusIsActive || subscriptionModule.IsUserNotified)
                return;

            showState = ShowState.Subs;
        }

        private void CheckLuckyBonus()
        {
            var processor = gamingManager.State.Journey.LuckyBonusProcessor;

            if(!processor.IsLuckyBonusActive || processor.IsUserNotified)
                return;

            showState = ShowState.LuckyBonus;
        }

        private void CheckBathyscapheOffer()
        {
            var processor = gamingManager.State.Journey.BathyscapheOfferProcessor;

            if(!processor.HasActiveOffer || processor.IsUserNotified)
                return;

            showState = ShowState.BathyscapheOffer;
        }

        private void ShowScreen()
        {
            if(showState == ShowState.None)
                return;
            
            switch(showState)
            {
                case ShowState.Subs:
                    ShowSubsScreen();
                    break;
                case ShowState.LuckyBonus:
                    ShowLuckyBonusScreen();
                    break;
                case ShowState.BathyscapheOffer:
                    ShowBathyscapheOfferScreen();
                    break;
            }
        }

        private void ShowSubsScreen()
        {
            // Opens the subscription alert with SubscriptionFeature.EMPTY and no callbacks.
            screenSystem.ShowSubscriptionAlert(SubscriptionFeature.EMPTY, null, null);
            
            showState = ShowState.None;
        }

        private void ShowLuckyBonusScreen()
        {
            screenSystem.ShowLuckyBonus();

            showState = ShowState.None;
        }

        private void ShowBathyscapheOfferScreen()
        {
            screenSystem.ShowBathyscapheOffer();

            showState = ShowState.None;
        }
    }
}
