/*
 * Drives the craft stage of a parts list item: it fills the resource slots from the part's craft
 * pack, keeps the resource craft button enabled only while the vessel can craft by resources, and
 * crafts by resources or hard currency. Each craft call hands RequestUpdate to the model as its
 * callback, which asks the list to update the item.
 */
using System;
using DrasaRa.Bathyscapher.Views.Buttons;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.DetailsStore
{
    /// <summary>
    /// Craft stage: the part is made from its resource pack or for hard currency. A tap on a
    /// missing resource opens its purchase.
    /// </summary>
    public class CraftDetailController : BaseDetailController
    {
        [SerializeField] private Button craftResourceButton;
        [SerializeField] private CurrencyButton craftHardCurButton;
        [SerializeField] private ResourcePresenter[] resources;

        private ScreenSystem screenSystem;
        private GlobalDiscreteTimer timer;
        private IDisposable timerSubscription;

        public Button CraftResourceButton => craftResourceButton;

        [Inject]
        private void Inject(ScreenSystem screenSystem, GlobalDiscreteTimer timer)
        {
            this.screenSystem = screenSystem;
            this.timer = timer;
        }

        private void Awake()
        {
            craftResourceButton.OnClickAsObservable().Subscribe(_ => CraftByResources()).AddTo(this);
            craftHardCurButton.OnClickAsObservable().Subscribe(_ => CraftByHardCurrency()).AddTo(this);
            foreach (var resource in resources)
            {
                resource.OnClick.Subscribe(OnClickResource).AddTo(this);
            }
        }

        private void OnEnable()
        {
            // Resources keep coming in while the store is open, so the button is checked each second.
            timerSubscription = timer.OnSecondPassed.Subscribe(_ => CheckCraftButton());
        }

        /// <summary>
        /// Dropping the timer subscription while disabled stops checks on a hidden item; OnEnable
        /// subscribes again.
        /// </summary>
        private void OnDisable()
        {
            RxUtils.SafeUnsubscribe(ref timerSubscription);
        }

        public override void UpdateViews()
        {
            base.UpdateViews();
            if (Detail == null)
                return;

            // Slots are filled in the pack's enumeration order, and a pack larger than the slots
            // is cut off, e.g. four resources into three slots shows only the first three.
            int i = 0;
            foreach (var item in Detail.baseData.craftPack)
            {
                if (i >= resources.Length)
                    break;

                resources[i].SetResourceData(item.Key, item.Value);
                i++;
            }

            // Leftover slots are cleared, e.g. a two-resource pack in three slots empties the
            // third, so nothing from a previously shown part stays.
            for (; i < resources.Length; i++)
            {
                resources[i].SetNoResource();
            }

            craftHardCurButton.Amount = Detail.baseData.craftHardPrice;
            // The button state is refreshed at once rather than waiting for the next timer tick.
            CheckCraftButton();
        }

        private void CheckCraftButton()
        {
            // Until a part is set, the button keeps whatever state it had.
            if (Detail != null)
                craftResourceButton.interactable = Module.Bathyscaphe.CanCraftDetailByResources(Detail);
        }

        private void CraftByResources()
        {
            if (Detail != null)
                Module.Bathyscaphe.CraftDetailByResources(Detail.Id, RequestUpdate);
        }

        private void CraftByHardCurrency()
        {
            if (Detail != null)
                Module.Bathyscaphe.CraftDetailByHardCurrency(Detail.Id, RequestUpdate);
        }

        private void OnClickResource(ResourcePresenter resource)
        {
            // Ids of zero or below are empty slots.
            if (resource.ResourceId <= 0 || Detail == null)
                return;

            screenSystem.ShowPurchaseOfResources(resource.ResourceId, Detail);
        }
    }
}
