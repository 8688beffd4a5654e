/*
 * Shows the license purchase panel for the bathyscaphe the module marks as next to unlock, with
 * soft and hard currency prices and an optional sale badge. UpdateForBathyscaphe decides
 * visibility and sets the prices. UpdateSoftButtonPositivity sets the soft button's label and
 * positive state on that call, after each resource sale and on every third timer tick while
 * enabled. The tutorial step for license cost forces the soft button into its positive state.
 */
using System;
using System.Text;
using TorroLor;
using DrasaRa.Bathyscapher.Model;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using DrasaRa.Bathyscapher.Views.Buttons;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.BathyscapheStore
{
	public class BathyscapheLicenseContainer : MonoBehaviour
	{
		private const string buyKey = "BUY";
		private const string buyRemainingKey = "BUY_REMAINING_GOLD";
		private static string _recipeString;
		/// <summary>
		/// Looked up once and cached in a static field, so all instances share the same uppercase
		/// text.
		/// </summary>
		private static string RecipeString
		{
			get { return _recipeString ?? (_recipeString = LocalizationUtils.Instance.GetString(buyKey, false).ToUpperInvariant()); }
		}
		private static string _buyRemainingString;
		private static string BuyRemainingString
		{
			get { return _buyRemainingString ?? (_buyRemainingString = LocalizationUtils.Instance.GetString(buyRemainingKey, false).ToUpperInvariant()); }
		}
		
		[SerializeField] private CurrencyButton softButton;
		[SerializeField] private CurrencyButton hardButton;

		[SerializeField] private GameObject[] saleObjects;
		[SerializeField] private GameObject[] noSaleObjects;
		[SerializeField] private LicenseSaleBorder[] borders;
		[SerializeField] private LicenseSaleMover[] movers;
		[SerializeField] private Text salePercentText;

		private CurrencyAmount softPrice;

		private IObservable<Unit> onSoftButtonClick;
        private IObservable<Unit> onHardButtonClick;

        public IObservable<Unit> OnSoftButtonClick => onSoftButtonClick ?? (onSoftButtonClick = softButton.OnClickAsObservable());
        public IObservable<Unit> OnHardButtonClick => onHardButtonClick ?? (onHardButtonClick = hardButton.OnClickAsObservable());

        private IDisposable timerSubscription;
		
		public CurrencyButton SoftButton { get { return softButton; } }

        private BathyscapheModule module;
        private GlobalDiscreteTimer timer;
		private TutorialManager tutorialManager;

		[Inject]
		private void Inject(IGamingManager gaming, GlobalDiscreteTimer timer, TutorialManager tutorialManager)
		{
			// Only the bathyscaphe module is kept from the gaming manager, read from its state
			// once at injection.
			module = gaming.State.BathyscapheModule;
			this.tutorialManager = tutorialManager;
			this.timer = timer;
		}

        public void UpdateForBathyscaphe(Bathyscaphe bathyscaphe, BathyscapheBlockedContainer blockedContainer)
        {
            // Hidden while the blocked container is shown, for null, or for any bathyscaphe other
            // than the one the module currently offers to unlock.
            if (blockedContainer.gameObject.activeSelf || bathyscaphe == null || module.BathyscapheToUnlock != bathyscaphe)
            {
                gameObject.SetActive(false);
                return;
            }
            gameObject.SetActive(true);

			if (tutorialManager.ShowNewBathyscapheLicenseCost)
			{
				softButton.IsPositive = true;
				softButton.Message = RecipeString;
			}
			else
			{
				UpdateSoftButtonPositivity(module);
			}

			softPrice = module.GetUnlockSoftPrice();
			softButton.Amount = softPrice;
            hardButton.Amount = module.GetUnlockHardPrice();
			
			// Compares the base soft cost from the bathyscaphe data with the module's current
			// unlock price to decide whether a sale is shown.
			UpdateSale(bathyscaphe.BaseData.softCost, softPrice);

			// Every resource sale refreshes the soft button, and AddTo(this) ties the subscription
			// to the game object's lifetime.
			module.ResourceStorage.OnSellResurces.Subscribe(_ => UpdateSoftButtonPositivity(module)).AddTo(this);
        }

        private void UpdateSoftButtonPositivity(BathyscapheModule module)
        {
            // Positive when soft currency covers the unlock or during the tutorial step; otherwise
            // the label switches to the remaining-gold text.
            softButton.IsPositive = module.CanUnlockBathyscapheBySoftCurrency() || tutorialManager.ShowNewBathyscapheLicenseCost;
            softButton.Message = softButton.IsPositive? RecipeString : BuyRemainingString;
        }

        private void OnEnable()
        {
			// The Where index counts ticks from each enable, so positivity is rechecked on ticks
			// 0, 3, 6 and so on.
			timerSubscription = timer.OnSecondPassed.Where((_, index) => index % 3 == 0)
                .Subscribe(_ =>
			    {
			        UpdateSoftButtonPositivity(module);
			    });
        }

        private void OnDisable()
        {
            timerSubscription.SafeUnsubscribe();
        }

        private void OnDestroy()
        {
            timerSubscription.SafeUnsubscribe();
        }

        private void UpdateSale(CurrencyAmount basePrice, CurrencyAmount price)
        {
			// A sale counts as active when the base price is lower than the current price.
			bool saleActive = basePrice < price;

			SetGameObjectsActive(saleObjects, !saleActive);
			SetGameObjectsActive(noSaleObjects, saleActive);

			if (saleActive)
			{
				// For example, a base of 80 and a price of 100 give 100 - 8000 / 100 = 20, shown
				// as "-20%".
				var salePercent = (int)(100 - (basePrice.value * 100) / price.value);
				salePercentText.text = $"-{salePercent.ToString()}%";

				// Borders and movers are recalculated only when a sale is shown.
				for (int i = 0; i < borders.Length; i++)
				{
					borders[i].Recalculate();
				}

				for (int i = 0; i < movers.Length; i++)
				{
					movers[i].Recalculate();
				}
			}
		}

		private void SetGameObjectsActive(GameObject[] gameObjects, bool active)
		{
			for (int i = 0; i < gameObjects.Length; i++)
			{
				gameObjects[i].SetActive(active);
			}
		}
    }
}
