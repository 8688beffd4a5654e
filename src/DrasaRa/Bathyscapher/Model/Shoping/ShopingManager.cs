/*
 * Holds the player's soft and hard currency, chest keys and repair kits in a ShopingState, which
 * is restored from and written back to save data under one key. Other game code reaches these
 * balances through IShopingProvider. Purchases take one of two routes: items priced in hard
 * currency are paid from the balance and credited at once, and other items go through the RENRIREN
 * store feature. Store setup runs in a fixed order: InitRENRIREN waits for player validation, then
 * shop items and store purchases are initialized, then the global observer is set and pending
 * purchases are processed. Store results reach ShopItemPurchased through that observer, and Tick
 * rechecks a running global sale.
 */
using TorroLor;
using TorroLor.GameCore;
using TorroLor.GameCore.Features;
using TorroLor.GameCore.Features.Notifications;
using TorroLor.GameCore.Features.RENRIREN;
using TorroLor.RENRIREN.Modules.Purchasing;
using TorroLor.RENRIREN.Utils;
using DrasaRa.Bathyscapher.Model.Analytics;
using DrasaRa.Bathyscapher.Model.Codes;
using DrasaRa.Bathyscapher.Model.Core;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using SimpleJSON;
using System;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.Shoping
{
	/// <summary>
	/// Several interfaces are implemented explicitly, so those members are reachable only through
	/// an interface reference: the provider calls, PostInit, Tick and ToSaveData.
	/// </summary>
	public class ShopingManager : IShopingManager, IShopingProvider, IPostInitiable, ITickable, ISaveable
	{
		/// <summary>
		/// Display order of shop sections, read from the game configuration as arrays of integer
		/// codes.
		/// </summary>
		public sealed class Base
		{
			/// <summary>
			/// Values start at 1, and the casts below do not validate, so an out-of-range integer
			/// in the config becomes an unnamed enum value.
			/// </summary>
			public enum PartsOfShop
			{
				shop = 1,
				dailyBonus,
				subscription,
				dailyChest,
				inviteFriends
			}

			public readonly PartsOfShop[] order;

			/// <summary>
			/// Filled from the subscriber_order array in the same way that order is filled.
			/// </summary>
			public readonly PartsOfShop[] subOrder;

			public Base(JSONNode node)
			{
				var array = node["order"].AsArray;
				order = new PartsOfShop[array.Count];
				for (var i = 0; i < order.Length; i++)
					order[i] = (PartsOfShop)array[i].AsInt;
				var array2 = node["subscriber_order"].AsArray;
				subOrder = new PartsOfShop[array2.Count];
				for (var j = 0; j < subOrder.Length; j++)
					subOrder[j] = (PartsOfShop)array2[j].AsInt;
			}
		}

		private const float saleCheckPeriod = 2f;

		/// <summary>
		/// The same key is used to load state in the constructor and to write it in ToSaveData.
		/// </summary>
		private const string saveKey = "shpng";

		/// <summary>
		/// These keys are looked up in the JSON passed to ReplaceBasicParameters and
		/// AddBasicParameters.
		/// </summary>
		private const string softCurrencyKey = "sft_crrnc";

		private const string hardCurrencyKey = "hrd_crrnc";

		private const string keysKey = "ks";

		/// <summary>
		/// Countdown between global-sale validity checks; it is reset to 2 whenever it reaches
		/// zero, and by EnableSale.
		/// </summary>
		private float saleCheckTimer;

		private Base baseData;

		private ShopingState state;

		private RENRIRENFeature renriren;

		private IProvidersRepository repository;

		private NotificationsFeature notifications;

		/// <summary>
		/// Held only while waiting for player validation, and released in OnPlayerValidated.
		/// </summary>
		private IDisposable playerSubscription;

		public Base BaseData
		{
			get
			{
				return baseData;
			}
		}

		public ShopingState State
		{
			get
			{
				return state;
			}
		}

		IShopingState IShopingManager.State
		{
			get
			{
				return state;
			}
		}

		CurrencyAmount IShopingProvider.CurrentSoftCurrency
		{
			get
			{
				return State.SoftCurrency;
			}
		}

		CurrencyAmount IShopingProvider.CurrentHardCurrency
		{
			get
			{
				return State.HardCurrency;
			}
		}

		ISubscriptionModule IShopingProvider.SubscriptionModule
		{
			get
			{
				return state.SubscriptionModule;
			}
		}

		long IShopingProvider.ChestKeyCount
		{
			get
			{
				return State.ChestKeys;
			}
		}

		/// <summary>
		/// Gives the IapName of the current subscription's shop item, or null when no subscription
		/// is active or its item id matches no shop item.
		/// </summary>
		public string SubscriptionId
		{
			get
			{
				var subscriptionModule = state.SubscriptionModule;
				if (!subscriptionModule.IsAnySubscriptionActive)
					return null;
				var currentSubscription = subscriptionModule.CurrentSubscription;
				var shopItem = FindShopItemById(currentSubscription.ShopItem);
				if (shopItem == null)
					return null;
				return shopItem.IapName;
			}
		}

		public ShopingManager(IProvidersRepository repository)
		{
			this.repository = repository;
			baseData = repository.GameConfiguration.data.shopingManager;
			var saveDataByKey = repository.SaveProvider.GetSaveDataByKey(saveKey);
			// Passes null to ShopingState when nothing has been saved under the key.
			state = new ShopingState(repository, saveDataByKey == null ? null : saveDataByKey.data);
			renriren = FeatureStorageUtils.RENRIREN(BBGC.Features);
			notifications = BBGC.Features.GetFeature<NotificationsFeature>();
		}

		/// <summary>
		/// Negative amounts are refused, and zero passes whenever the balance is not negative.
		/// </summary>
		public bool CanSpendSoftCurrency(CurrencyAmount currency)
		{
			if (currency < CurrencyAmount.zero)
				return false;
			return currency <= state.SoftCurrency;
		}

		public bool CanSpendHardCurrency(CurrencyAmount currency)
		{
			if (currency < CurrencyAmount.zero)
				return false;
			return currency <= state.HardCurrency;
		}

		/// <summary>
		/// The base amount is the computed soft amount for soft items, or hardCurrency otherwise.
		/// Each active sale for this item adds CalculateSale, and a running global sale then
		/// multiplies the total. Example: hardCurrency 100 and one active sale with Power 0.25 give
		/// 125; a global power of 1.5 turns that into 187.5.
		/// </summary>
		public CurrencyAmount CalculateActualReward(ShopItem shopItem)
		{
			if (shopItem == null)
				return CurrencyAmount.zero;
			var result = shopItem.IsSoft ? CalculateAmountOfSoftCurrencyPerHardCurrency(shopItem) : shopItem.hardCurrency;
			for (var i = 0; i < state.ShopSales.Count; i++)
			{
				ShopSale shopSale = state.ShopSales[i];
				if (!shopSale.IsActive)
					continue;
				if (shopSale.ShopItem != shopItem.id)
					continue;
				result += CalculateSale(shopItem, shopSale);
			}
			if (state.IsGlobalSaleEnabled)
				result *= (CurrencyAmount)state.GlobalSalePower;
			return result;
		}

		/// <summary>
		/// Charges the missing soft currency's share of the total, times hardPrice, times the
		/// configured disadvantage factor, rounded up and clamped to the range 1 to hardPrice.
		/// Example: balance 300, need 100, hardPrice 20 and factor 1.2 give 100/400 × 20 × 1.2 = 6.
		/// </summary>
		public CurrencyAmount CalculateHardPriceForLacksSoft(CurrencyAmount neededSoft, CurrencyAmount hardPrice)
		{
			var hardCurrency = neededSoft / (state.SoftCurrency + neededSoft) * hardPrice;
			hardCurrency *= (CurrencyAmount)repository.GameConfiguration.data.disadvantageSoftPlusHard;
			hardCurrency = hardCurrency.Ceil();
			if (hardCurrency > hardPrice)
				hardCurrency = hardPrice;
			else if (hardCurrency < (CurrencyAmount)1f)
				hardCurrency = (CurrencyAmount)1f;
			return hardCurrency;
		}

		public ShopItem FindShopItemById(int id)
		{
			foreach (ShopItem shopItem in state.ShopItems)
				if (shopItem.id == id)
					return shopItem;
			return null;
		}

		/// <summary>
		/// Overwrites only the keys present in data, without going through the add rules and
		/// without saving.
		/// </summary>
		public void ReplaceBasicParameters(JSONNode data)
		{
			if (data[softCurrencyKey].Tag != JSONNodeType.None)
				state.SoftCurrency = new CurrencyAmount((PDouble)data[softCurrencyKey].AsDouble);
			if (data[hardCurrencyKey].Tag != JSONNodeType.None)
				state.HardCurrency = new CurrencyAmount((PDouble)data[hardCurrencyKey].AsDouble);
			if (data[keysKey].Tag != JSONNodeType.None)
				state.ChestKeys = data[keysKey].AsLong;
		}

		/// <summary>
		/// Goes through the provider interface, so each add follows that path's rules: hard
		/// currency saves, chest keys are skipped under unlimited keys, and soft currency is not
		/// saved. Soft and key grants mark codeInfo.hasOtherContent, while hard grants record their
		/// amount.
		/// </summary>
		public void AddBasicParameters(JSONNode data, BonusCodeInfo codeInfo)
		{
			if (data[softCurrencyKey].Tag != JSONNodeType.None)
			{
				codeInfo.hasOtherContent = true;
				repository.ShopingProvider.AddSoftCurrency(new CurrencyAmount((PDouble)data[softCurrencyKey].AsDouble));
			}
			if (data[hardCurrencyKey].Tag != JSONNodeType.None)
			{
				var hardCurrency = new CurrencyAmount((PDouble)data[hardCurrencyKey].AsDouble);
				codeInfo.hardCurrency = hardCurrency;
				repository.ShopingProvider.AddHardCurrency(hardCurrency);
			}
			if (data[keysKey].Tag != JSONNodeType.None)
			{
				codeInfo.hasOtherContent = true;
				repository.ShopingProvider.AddChestKey(data[keysKey].AsLong);
			}
		}

		/// <summary>
		/// Prices a soft item against a basket of as many details as are installed. The basket
		/// takes every detail still to unlock, then fills the remaining slots from not-crafted,
		/// then crafted, then max-level installed details, and sums their soft and hard unlock
		/// prices. The count cancels, giving softSum / hardSum × price × coefficient. Example: sums
		/// 400 and 20 with price 10 and coefficient 1 give 200.
		/// </summary>
		public CurrencyAmount CalculateAmountOfSoftCurrencyPerHardCurrency(ShopItem shopItem)
		{
			if (!shopItem.IsSoft)
				return CurrencyAmount.zero;
			if (GameController.Instance == null)
				return CurrencyAmount.zero;
			Bathyscaphe bathyscaphe = GameController.Instance.GamingManager.State.BathyscapheModule.Bathyscaphe;
			var detailsToUnlock = bathyscaphe.DetailsToUnlock;
			var notCraftedDetails = bathyscaphe.NotCraftedDetails;
			var craftedDetails = bathyscaphe.CraftedDetails;
			var installedDetails = bathyscaphe.InstalledDetails;
			var currencyAmount = CurrencyAmount.zero;
			var currencyAmount2 = CurrencyAmount.zero;
			if (detailsToUnlock.Count != 0)
				foreach (var detail in detailsToUnlock)
				{
					currencyAmount += detail.baseData.unlockSoftPrice;
					currencyAmount2 += detail.baseData.unlockHardPrice;
				}
			// Slots left in the basket; if more details need unlocking than are installed, this is
			// negative and nothing more is added.
			var num = installedDetails.Count - detailsToUnlock.Count;
			if (num > 0 && notCraftedDetails.Count != 0)
				foreach (var detail2 in notCraftedDetails)
				{
					currencyAmount += detail2.baseData.unlockSoftPrice;
					currencyAmount2 += detail2.baseData.unlockHardPrice;
					num--;
					if (num == 0)
						break;
				}
			if (num > 0 && craftedDetails.Count != 0)
				foreach (var detail3 in craftedDetails)
				{
					currencyAmount += detail3.baseData.unlockSoftPrice;
					currencyAmount2 += detail3.baseData.unlockHardPrice;
					num--;
					if (num == 0)
						break;
				}
			if (num > 0)
			{
				int installedDetailMaxLevel = bathyscaphe.GetInstalledDetailMaxLevel();
				foreach (Detail item in installedDetails)
				{
					if (item.Level != installedDetailMaxLevel)
						continue;
					currencyAmount += item.baseData.unlockSoftPrice;
					currencyAmount2 += item.baseData.unlockHardPrice;
					num--;
					if (num == 0)
						break;
				}
			}
			var priceHardCurrency = shopItem.priceHardCurrency;
			var currencyAmount3 = currencyAmount / (CurrencyAmount)installedDetails.Count;
			// Dividing both sums by the installed count keeps the ratio the same as softSum /
			// hardSum.
			currencyAmount3 *= priceHardCurrency / (currencyAmount2 / (CurrencyAmount)installedDetails.Count) * (CurrencyAmount)shopItem.coefficient;
			return currencyAmount3;
		}

		/// <summary>
		/// Runs store setup at once if the player is already validated; otherwise it waits for the
		/// validation event.
		/// </summary>
		public void InitRENRIREN()
		{
			if (repository.PlayerProvider.IsPlayerValidated)
				OnPlayerValidated();
			else
				playerSubscription = repository.PlayerProvider.OnPlayerValidated.Subscribe(delegate { OnPlayerValidated(); });
		}

		/// <summary>
		/// An unknown id fails with code -1 and a message instead of reaching the store.
		/// </summary>
		public void BuyShopItem(int shopItemId, Block onSuccess, Block onCancel, FailBlock onFail, bool fromAlert = false)
		{
			ShopItem shopItem = FindShopItemById(shopItemId);
			if (shopItem == null)
			{
				DelegateUtils.SafeInvoke(onFail, -1L, "Shop item not finded");
				return;
			}
			BuyShopItem(shopItem, onSuccess, onCancel, onFail, fromAlert);
		}

		/// <summary>
		/// Stores the reward on the item before paying, so ShopItemPurchased credits the amount
		/// computed at purchase time. Hard-priced items are paid from the balance and credited
		/// inside the success callback, and onCancel is not used on that route. Store items only
		/// report success here; crediting comes from the global observer.
		/// </summary>
		public void BuyShopItem(ShopItem shopItem, Block onSuccess, Block onCancel, FailBlock onFail, bool fromAlert = false)
		{
			if (shopItem == null)
			{
				DelegateUtils.SafeInvoke(onFail);
				return;
			}
			shopItem.ActualReward = CalculateActualReward(shopItem);
			if (shopItem.IsSoldForHardCurrency)
				SpendHardCurrency(shopItem.priceHardCurrency, delegate
				{
					AnalyticsManager.Instance.PurchaseSoftCurrencyShopItem(shopItem, fromAlert);
					ShopItemPurchased(shopItem);
					DelegateUtils.SafeInvoke(onSuccess);
				}, onFail, true);
			else
				PurchaseShopItem(shopItem, delegate
				{
					DelegateUtils.SafeInvoke(onSuccess);
					AnalyticsManager.Instance.PurchaseOfShopItemFromShop(shopItem);
				}, onCancel, onFail, fromAlert);
		}

		public void RestorePurchases(Block onSuccess, FailBlock onFail)
		{
			renriren.RestorePurchases(delegate
			{
				DelegateUtils.SafeInvoke(onSuccess);
			}, onFail);
		}

		/// <summary>
		/// An unknown subscription item passes null on, and PurchaseShopItem turns that into
		/// onFail.
		/// </summary>
		void IShopingProvider.BuySubscription(ShopSubscription subscription, Block onSuccess, Block onCancel, FailBlock onFail)
		{
			if (subscription == null)
			{
				DelegateUtils.SafeInvoke(onFail);
				return;
			}
			var shopItem = FindShopItemById(subscription.ShopItem);
			PurchaseShopItem(shopItem, onSuccess, onCancel, onFail);
		}

		/// <summary>
		/// Ignores non-positive amounts and does not save.
		/// </summary>
		void IShopingProvider.AddSoftCurrency(CurrencyAmount currency)
		{
			if (currency <= CurrencyAmount.zero)
				return;
			state.SoftCurrency += currency;
		}

		/// <summary>
		/// The explicit provider wrappers below all pass needSave true.
		/// </summary>
		void IShopingProvider.AddHardCurrency(CurrencyAmount currency)
		{
			AddHardCurrency(currency, true);
		}

		void IShopingProvider.SpendHardCurrency(CurrencyAmount currency, Block onSuccess, FailBlock onFail)
		{
			SpendHardCurrency(currency, onSuccess, onFail, true);
		}

		void IShopingProvider.AddChestKey(long count)
		{
			AddChestKey(count, true);
		}

		void IShopingProvider.AddRepairKits(long count)
		{
			AddRepairKits(count, true);
		}

		void IShopingProvider.SpendChestKey(long count, Block onSuccess, FailBlock onFail)
		{
			SpendChestKey(count, onSuccess, onFail, true);
		}

		void IShopingProvider.SpendRepairKits(long count, Block onSuccess, FailBlock onFail)
		{
			SpendRepairKits(count, onSuccess, onFail, true);
		}

		/// <summary>
		/// Serializes the whole state under the same key used for loading.
		/// </summary>
		SaveData ISaveable.ToSaveData()
		{
			return new SaveData(saveKey, state.ToJSON());
		}

		private CurrencyAmount CalculateSale(ShopItem shopItem, ShopSale shopSale)
		{
			var currencyAmount = new CurrencyAmount((PDouble)(shopItem.hardCurrency * (CurrencyAmount)shopSale.Power));
			currencyAmount.Floor();
			return currencyAmount;
		}

		/// <summary>
		/// The store success callback only logs analytics and forwards onSuccess.
		/// </summary>
		private void PurchaseShopItem(ShopItem shopItem, Block onSuccess, Block onCancel, FailBlock onFail, bool fromAlert = false)
		{
			if (shopItem == null)
			{
				DelegateUtils.SafeInvoke(onFail);
				return;
			}
			renriren.BuyProduct(
				shopItem,
				delegate (PurchaseAnswer answer)
				{
					AnalyticsManager.Instance.PurchaseShopItem(shopItem, answer, fromAlert);
					DelegateUtils.SafeInvoke(onSuccess);
				},
				onCancel,
				onFail);
		}

		/// <summary>
		/// Does nothing for non-positive counts or while the subscription grants unlimited keys; it
		/// saves through TryToSave rather than Save.
		/// </summary>
		private void AddChestKey(long count, bool needSave)
		{
			if (count <= 0L)
				return;
			if (state.SubscriptionModule.IsThisFeatureAvailable(SubscriptionFeature.UNLIMITED_KEYS))
				return;
			state.ChestKeys += count;
			if (needSave)
				repository.SaveProvider.TryToSave();
		}

		private void AddRepairKits(long count, bool needSave)
		{
			if (count <= 0L)
				return;
			state.RepairKits += count;
			if (needSave)
				repository.SaveProvider.TryToSave();
		}

		/// <summary>
		/// Under unlimited keys this succeeds without deducting. A negative count or a count above
		/// the balance fails, and a count of zero succeeds.
		/// </summary>
		private void SpendChestKey(long count, Block onSuccess, FailBlock onFail, bool needSave)
		{
			if (state.SubscriptionModule.IsThisFeatureAvailable(SubscriptionFeature.UNLIMITED_KEYS))
			{
				DelegateUtils.SafeInvoke(onSuccess);
				return;
			}
			if (count < 0L || state.ChestKeys < count)
			{
				DelegateUtils.SafeInvoke(onFail);
				return;
			}
			state.ChestKeys -= count;
			if (needSave)
				repository.SaveProvider.TryToSave();
			DelegateUtils.SafeInvoke(onSuccess);
		}

		/// <summary>
		/// Same checks and save order as SpendChestKey, without the subscription bypass.
		/// </summary>
		private void SpendRepairKits(long count, Block onSuccess, FailBlock onFail, bool needSave)
		{
			if (count < 0L || state.RepairKits < count)
			{
				DelegateUtils.SafeInvoke(onFail);
				return;
			}
			state.RepairKits -= count;
			if (needSave)
				repository.SaveProvider.TryToSave();
			DelegateUtils.SafeInvoke(onSuccess);
		}

		/// <summary>
		/// Unlike the key and kit adds, this saves with Save rather than TryToSave.
		/// </summary>
		private void AddHardCurrency(CurrencyAmount currency, bool needSave)
		{
			if (currency <= CurrencyAmount.zero)
				return;
			state.HardCurrency += currency;
			if (needSave)
				repository.SaveProvider.Save();
		}

		private void AddSoftCurrency(CurrencyAmount currency)
		{
			if (currency <= CurrencyAmount.zero)
				return;
			state.SoftCurrency += currency;
		}

		/// <summary>
		/// When the balance is short, the alert receives the shortfall (balance 3, cost 10 gives
		/// 7), and its confirm path deducts the full cost.
		/// </summary>
		private void SpendHardCurrency(CurrencyAmount currency, Block onSuccess, FailBlock onFail, bool needSave)
		{
			if (currency < CurrencyAmount.zero)
			{
				DelegateUtils.SafeInvoke(onFail);
				return;
			}
			if (state.HardCurrency < currency)
			{
				var lackOfCurrency = currency - state.HardCurrency;
				repository.AlertingProvider.RequestNotEnoughHardCurrencyAlert(lackOfCurrency, delegate
				{
					InternalSpendHardCurrency(currency, onSuccess, needSave);
				}, onFail);
			}
			else
				InternalSpendHardCurrency(currency, onSuccess, needSave);
		}

		/// <summary>
		/// Deducts without checking the balance. onSuccess runs before the save, so changes made in
		/// that callback, such as crediting a bought item, are included in it.
		/// </summary>
		private void InternalSpendHardCurrency(CurrencyAmount currency, Block onSuccess, bool needSave)
		{
			state.HardCurrency -= currency;
			DelegateUtils.SafeInvoke(onSuccess);
			if (needSave)
				repository.SaveProvider.Save();
			AnalyticsManager.Instance.SpendHardCurrency(currency);
		}

		/// <summary>
		/// Any hard-currency or subscription change pushes a player update.
		/// </summary>
		void IPostInitiable.PostInit()
		{
			state.OnHardCurrencyChanged
				.Subscribe(
					delegate
					{
						repository.PlayerProvider.UpdatePlayer(null, null);
					});
			state.SubscriptionModule.OnChangeSubscription
				.Subscribe(
					delegate
					{
						repository.PlayerProvider.UpdatePlayer(null, null);
					});
		}

		/// <summary>
		/// Saves after onSuccess runs.
		/// </summary>
		void IShopingProvider.SpendSoftCurrency(CurrencyAmount currency, Block onSuccess, FailBlock onFail)
		{
			if (!CanSpendSoftCurrency(currency))
			{
				DelegateUtils.SafeInvoke(onFail);
				return;
			}
			state.SoftCurrency -= currency;
			DelegateUtils.SafeInvoke(onSuccess);
			repository.SaveProvider.Save();
		}

		/// <summary>
		/// When soft currency is short, the alert gets the shortfall and the hard price. Its first
		/// callback spends that hard price, and its second reports success and saves without
		/// changing the soft balance here.
		/// </summary>
		void IShopingProvider.SpendSoftCurrency(CurrencyAmount softCurrency, CurrencyAmount hardCurrency, Block onSuccess, FailBlock onFail)
		{
			if (softCurrency < CurrencyAmount.zero)
			{
				DelegateUtils.SafeInvoke(onFail);
				return;
			}
			if (state.SoftCurrency < softCurrency)
			{
				var maxLackOfCurrency = softCurrency - state.SoftCurrency;
				if (maxLackOfCurrency < CurrencyAmount.zero)
					maxLackOfCurrency = CurrencyAmount.zero;
				repository.AlertingProvider.RequestNotEnoughSoftCurrencyAlert(
					maxLackOfCurrency,
					hardCurrency,
					delegate
					{
						InternalSpendHardCurrency(hardCurrency, onSuccess, true);
					},
					delegate
					{
						DelegateUtils.SafeInvoke(onSuccess);
						repository.SaveProvider.Save();
					},
					onFail
				);
			}
			else
			{
				state.SoftCurrency -= softCurrency;
				DelegateUtils.SafeInvoke(onSuccess);
				repository.SaveProvider.Save();
			}
		}

		/// <summary>
		/// Runs only while GlobalSaleRevokeTime is zero or more; the check comes before the
		/// decrement, so a timer at or below zero fires on this tick.
		/// </summary>
		void ITickable.Tick(float dt)
		{
			if (state.GlobalSaleRevokeTime >= 0L)
			{
				if (saleCheckTimer <= 0f)
				{
					saleCheckTimer = 2f;
					state.CheckGlobalSaleValidity();
				}
				saleCheckTimer -= dt;
			}
		}

		/// <summary>
		/// Adds a share of the current balance, for example 1000 × 0.1 adds 100; non-positive
		/// results are ignored, and nothing is saved.
		/// </summary>
		void IShopingProvider.MultiplySoftCurrency(float percentage)
		{
			var currencyAmount = new CurrencyAmount(State.SoftCurrency.value * (PDouble)percentage);
			if (currencyAmount <= CurrencyAmount.zero)
				return;
			state.SoftCurrency += currencyAmount;
		}

		/// <summary>
		/// The revoke time is now plus saleTime, and resetting the timer delays the first validity
		/// check by 2.
		/// </summary>
		void IShopingProvider.EnableSale(float salePower, long saleTime)
		{
			state.GlobalSalePower = salePower;
			state.GlobalSaleRevokeTime = TorroLor.Chronometer.TimeModule.ActualTime + saleTime;
			saleCheckTimer = 2f;
		}

		/// <summary>
		/// Pays the prorated hard price, then sets soft to zero, because the whole soft balance
		/// goes into the cost. needSave is false because the callback saves.
		/// </summary>
		public void SpendSoftPlusHard(CurrencyAmount neededSoft, CurrencyAmount hardCost, Block onSuccess, FailBlock onFail)
		{
			var hardAmount = CalculateHardPriceForLacksSoft(neededSoft, hardCost);
			SpendHardCurrency(hardAmount, delegate
			{
				state.SoftCurrency = (CurrencyAmount)0;
				repository.SaveProvider.Save();
				DelegateUtils.SafeInvoke(onSuccess);
			}, onFail, false);
		}

		/// <summary>
		/// Unsubscribes first so a repeated validation event cannot run setup again. Shop items are
		/// initialized with the player id before their IAP list is handed to the store.
		/// </summary>
		private void OnPlayerValidated()
		{
			RxUtils.SafeUnsubscribe(ref playerSubscription);
			state.InitializeShopItems(repository.PlayerProvider.Player.Id);
			renriren.InitializePurchases(state.shopItemsWithIapId, OnRenrirenPurchasesInitialized);
		}

		/// <summary>
		/// The global observer must be set before pending products are processed, so validated
		/// pending purchases are granted through OnRENRIRENPurchaseSucceded.
		/// </summary>
		private void OnRenrirenPurchasesInitialized()
		{
			renriren.SetGlobalValidationObserver(OnRENRIRENPurchaseSucceded, OnRENRIRENPurhcaseCanceled, OnRENRIRENPurchaseFailed);
			renriren.GetPurchaseItemsPrices();

			state.SubscriptionModule.ResetSubscription();

			renriren.ProcessPendingProducts(ProcessPendingProducts);
		}

		/// <summary>
		/// Credits the item matched by IapName, then saves, because ShopItemPurchased's
		/// hard-currency path does not save.
		/// </summary>
		private void OnRENRIRENPurchaseSucceded(string iapName, FailCode errorCode, string errorMessage)
		{
			Debug.Log(string.Format("Succeded global: {0}", iapName));

			var shopItem = FindShopItemByIapName(iapName);
			ShopItemPurchased(shopItem);

			repository.SaveProvider.Save();
		}

		private void OnRENRIRENPurhcaseCanceled(string iapName, FailCode errorCode, string errorMessage)
		{
			Debug.Log(string.Format("Canceled global: {0}", iapName));

			var shopItem = FindShopItemByIapName(iapName);
			ShopItemCanceled(shopItem);
		}

		/// <summary>
		/// Shows a localized warning before telling the offer processors.
		/// </summary>
		private void OnRENRIRENPurchaseFailed(string iapName, FailCode errorCode, string errorMessage)
		{
			notifications.ShowNotification(new Notification(
				NotificationType.Warning,
				LocalizationUtils.Instance.GetString("BBGC_INIT_ERROR_TITLE")
				));

			Debug.Log(string.Format("Failed global: {0}; Code: {1}", iapName, errorCode));

			var shopItem = FindShopItemByIapName(iapName);
			ShopItemFailed(shopItem);
		}

		/// <summary>
		/// Subscriptions go to the subscription module and offers to their processors; every other
		/// item credits currency. The stored reward is used once and cleared, and a zero value, as
		/// for a pending purchase that never passed through BuyShopItem, is recalculated. Hard
		/// currency is added without saving; the callers save.
		/// </summary>
		private void ShopItemPurchased(ShopItem shopItem)
		{
			if (shopItem.Type == ProductType.Subscription)
			{
				var subscriptionModule = state.SubscriptionModule;
				subscriptionModule.ProcessPurchase(shopItem);
			}
			else if (shopItem.isBathyscapheOffer)
				repository.GamingManagerProvider.Journey.BathyscapheOfferProcessor.OfferPurchased();
			else if (shopItem.isLuckyBonusOffer)
				repository.GamingManagerProvider.Journey.LuckyBonusProcessor.OfferPurchased();
			else
			{
				var reward = shopItem.ActualReward;
				shopItem.ActualReward = CurrencyAmount.zero;
				if (reward == CurrencyAmount.zero)
					reward = CalculateActualReward(shopItem);
				if (shopItem.IsSoft)
					AddSoftCurrency(reward);
				else
					AddHardCurrency(reward, false);
			}
		}

		/// <summary>
		/// Only offer items react to a cancel; other items are ignored.
		/// </summary>
		private void ShopItemCanceled(ShopItem shopItem)
		{
			if (shopItem.isBathyscapheOffer)
				repository.GamingManagerProvider.Journey.BathyscapheOfferProcessor.OfferCanceled();
			else if (shopItem.isLuckyBonusOffer)
				repository.GamingManagerProvider.Journey.LuckyBonusProcessor.OfferCanceled();
		}

		/// <summary>
		/// As with cancel, only offer items are told of a failure.
		/// </summary>
		private void ShopItemFailed(ShopItem shopItem)
		{
			if (shopItem.isBathyscapheOffer)
				repository.GamingManagerProvider.Journey.BathyscapheOfferProcessor.OfferFailed();
			else if (shopItem.isLuckyBonusOffer)
				repository.GamingManagerProvider.Journey.LuckyBonusProcessor.OfferFailed();
		}

		/// <summary>
		/// Matches on PlatformInAppName rather than IapName and validates only the first match. A
		/// validation failure is only logged, and success is credited through the global observer.
		/// </summary>
		private void ProcessPendingProducts(string iapName, FailCode errorCode, string errorMessage)
		{
			if (string.IsNullOrEmpty(iapName))
				return;
			foreach (var shopItem in state.shopItems)
			{
				var platformInAppName = string.Empty;
				platformInAppName = shopItem.PlatformInAppName;
				if (!iapName.Equals(platformInAppName))
					continue;
				renriren.ValidatePurchase(shopItem, delegate (long code, string error)
				{
					Debug.Log(String.Format("Failed to validate pending iap: {0}", error));
				});
				break;
			}
		}

		/// <summary>
		/// Returns null for an empty name or when no item's IapName matches.
		/// </summary>
		public ShopItem FindShopItemByIapName(string iapName)
		{
			if (string.IsNullOrEmpty(iapName))
				return null;
			foreach (var shopItem in state.shopItems)
				if (string.Equals(iapName, shopItem.IapName))
					return shopItem;
			return null;
		}
	}
}
