/*
 * Shows a store marker when the player can afford to unlock the next bathyscaphe, or can craft any
 * uncrafted one from resources. The check runs at once on enable and on every bathyscaphe state
 * change from the module. While the component is enabled, it also reruns on a countdown of global
 * timer seconds.
 */
using TorroLor;
using DrasaRa.Bathyscapher.Model;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.Model.Shoping;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store
{
    public class BathyscapheStoreMark : MonoBehaviour
    {
        [SerializeField] private GameObject root;
        /// <summary>
        /// Number of timer ticks between timed rechecks; with 3, the view refreshes on every third
        /// OnSecondPassed tick. With zero or less, the counter passes zero before the first
        /// comparison, so no timed refresh happens.
        /// </summary>
        public int updateTickCount = 3;

        private GlobalDiscreteTimer timer;
        private IShopingManager shoping;
        private BathyscapheModule module;

        int updateTickCounter;

        IDisposable moduleSubscription;
        IDisposable timerSubscription;

        [Inject]
        private void Inject(IGamingManager gaming, IShopingManager shoping, GlobalDiscreteTimer timer)
        {
            this.module = gaming.State.BathyscapheModule;
            this.shoping = shoping;
            this.timer = timer;
        }

        private void Awake()
        {
            // Subscribed in Awake and released only in OnDestroy, so state changes refresh the
            // marker even while this component is disabled.
            moduleSubscription = module.OnBathyscapheStateChanged.Subscribe(OnBathyscapheStateChanged);
        }

        private void OnDestroy()
        {
            RxUtils.SafeUnsubscribe(ref moduleSubscription);
            RxUtils.SafeUnsubscribe(ref timerSubscription);
        }

        private void OnEnable()
        {
            // Clears any earlier timer subscription so that repeated enables never stack handlers.
            RxUtils.SafeUnsubscribe(ref timerSubscription);
            updateTickCounter = updateTickCount;
            // The Where filter decrements the counter on every tick as a side effect.
            // OnUpdateByTime restores the counter, which restarts the countdown.
            timerSubscription = timer.OnSecondPassed.Where(_ => (--updateTickCounter) == 0).Subscribe(OnUpdateByTime);
            UpdateView();
        }

        private void OnDisable()
        {
            RxUtils.SafeUnsubscribe(ref timerSubscription); 
        }

        private void UpdateView()
        {
            root.SetActive(CanUnlock() || CheckForCraft());
        }

        private bool CanUnlock()
        {
            if (module.BathyscapheToUnlock == null)
            {
                return false;
            }
            CurrencyAmount price = module.GetUnlockSoftPrice();
            return shoping.CanSpendSoftCurrency(price);
        }

        private bool CheckForCraft()
        {
            IList<Bathyscaphe> notCraft = module.NotCraftedBathyscaphes;
            // Stops at the first bathyscaphe the module reports as craftable from resources; an
            // empty list gives false.
            foreach (var item in notCraft)
            {
                if (module.CanCraftBathyscapheByResources(item))
                {
                    return true;
                }
            }
            return false;
        }

        private void OnUpdateByTime(Null _)
        {
            updateTickCounter = updateTickCount;
            UpdateView();
        }

        private void OnBathyscapheStateChanged(Bathyscaphe bathyscaphe)
        {
            UpdateView();
        }
    }
}
