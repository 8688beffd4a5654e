/*
 * Keeps the player's soft and hard currency, chest keys, repair kits, global sale and shop
 * catalogue, and writes them to and reads them from a JSON save. The constructor either takes
 * config defaults or parses a saved node, and both paths also build the daily bonus manager and
 * subscription module, handing them the matching sub-node or null. The four counters live in
 * reactive properties: their internal setters clamp negatives to zero and skip unchanged values,
 * and the change observables hand those properties to listeners. InitializeShopItems is called
 * separately to fill the catalogue from config. The global sale is checked only when read:
 * IsGlobalSaleEnabled first expires it against the current time.
 */
namespace DrasaRa.Bathyscapher.Model.Shoping
{
    using System;
    using System.Collections.Generic;
    using TorroLor;
    using TorroLor.Chronometer;
    using TorroLor.RENRIREN.Modules.Purchasing;
    using TorroLor.Utils.Collections;
    using DrasaRa.Bathyscapher.Model.Core.Configuration;
    using DrasaRa.Bathyscapher.Model.Core.Providing;
    using DrasaRa.Bathyscapher.Model.Gaming.Shop;
    using DrasaRa.Bathyscapher.Model.Saving;
    using SimpleJSON;
    using UniRx;
    /// <summary>
    /// Hold info about user currency and shop states 
    /// </summary>
    public class ShopingState : IShopingState, IEncodable
    {
        /// <summary>
        /// Save keys. InitializeFromSave reads exactly the keys ToJSON writes, so a key must be
        /// changed in both places for existing saves to load.
        /// </summary>
        private const string softCurrencyKey = "sft_crrnc";
        private const string hardCurrencyKey = "hrd_crrnc";
        private const string globalSalePowerKey = "sl_pwr";
        private const string globalSaleRevokeDateKey = "sl_rvk";
        private const string chestKeysKey = "chst_ks";
        private const string repairKitsKey = "rpr_kts__ks";
        private const string dailyBonusKey = "dly_bns";
        private const string subscriptionKey = "sub";

        /// <summary>
        /// The subset of shopItems whose IapName is non-empty, kept in config order rather than
        /// index order. It is filled by InitializeShopItems and is null before that runs.
        /// </summary>
        internal ShopItem[] shopItemsWithIapId;

        private readonly GameConfiguration config;

        /// <summary>
        /// The catalogue built by InitializeShopItems and sorted by index. shopSales is copied from
        /// config in the same call.
        /// </summary>
        internal List<ShopItem> shopItems = new List<ShopItem>();
        internal List<ShopSale> shopSales = new List<ShopSale>();

        private ReactiveProperty<CurrencyAmount> softCurrency = new ReactiveProperty<CurrencyAmount>();
        private ReactiveProperty<CurrencyAmount> hardCurrency = new ReactiveProperty<CurrencyAmount>();

        private ReactiveProperty<PLong> chestKeys = new ReactiveProperty<PLong>();
        private ReactiveProperty<PLong> repairKits = new ReactiveProperty<PLong>();

        /// <summary>
        /// Backing values for the global sale. A revoke time of -1 marks no sale, and
        /// CheckGlobalSaleValidity also zeroes the power when it expires a sale.
        /// </summary>
        private PFloat pGlobalSalePower;
        private PLong pGlobalSaleRevokeTime;

        public ShopingState(IProvidersRepository repository, JSONNode saveData)
        {
            config = repository.GameConfiguration;

            // A missing node, or one whose Tag is None, counts as a new player and takes the
            // config defaults. Any other node is parsed as a save.
            if (saveData == null || saveData.Tag == JSONNodeType.None)
            {
                FirstInitialize(repository);
            }
            else
            {
                InitializeFromSave(saveData, repository);
            }
        }

        /// <summary>
        /// Manager for daily bonus
        /// </summary>
        public DailyBonusManager DailyBonusManager { get; private set; }

        /// <summary>
        /// Subscription module
        /// </summary>
        public SubscriptionModule SubscriptionModule { get; private set; }

        /// <summary>
        /// Power of global sale. If equal to 0, there is no global sale 
        /// </summary>
        public float GlobalSalePower
        {
            get
            {
                return pGlobalSalePower;
            }
            set
            {
                pGlobalSalePower = value;
            }
        }

        /// <summary>
        /// Get last date when global sale going to end. If sale is disabled, return -1
        /// </summary>
        public long GlobalSaleRevokeTime
        {
            get
            {
                return pGlobalSaleRevokeTime;
            }
            set
            {
                pGlobalSaleRevokeTime = value;
            }
        }

        /// <summary>
        /// An explicit interface member, so IShopingState callers get the module as
        /// ISubscriptionModule while this class exposes the concrete type.
        /// </summary>
        ISubscriptionModule IShopingState.SubscriptionModule => SubscriptionModule;

        /// <summary>
        /// Soft currency
        /// </summary>
        public CurrencyAmount SoftCurrency
        {
            get => softCurrency.Value;
            internal set
            {
                // A negative value is stored as zero rather than rejected; for example, assigning
                // -20 leaves the balance at 0.
                if (value < CurrencyAmount.zero)
                {
                    value = CurrencyAmount.zero;
                }

                // Returning early on an equal value keeps the reactive property from being written
                // when nothing changed.
                if (softCurrency.Value == value)
                {
                    return;
                }

                softCurrency.Value = value;
            }
        }

        /// <summary>
        /// Hard currency
        /// </summary>
        public CurrencyAmount HardCurrency
        {
            get => hardCurrency.Value;
            internal set
            {
                if (value < CurrencyAmount.zero)
                {
                    value = CurrencyAmount.zero;
                }

                if (hardCurrency.Value == value)
                {
                    return;
                }

                hardCurrency.Value = value;
            }
        }

        /// <summary>
        /// Chest keys count
        /// </summary>
        public long ChestKeys
        {
            get => chestKeys.Value;
            internal set
            {
                // The same clamp and early return as the currency setters, applied to a plain
                // count.
                if (value < 0)
                {
                    value = 0;
                }

                if (chestKeys.Value == value)
                {
                    return;
                }

                chestKeys.Value = value;
            }
        }

        /// <summary>
        /// Repair kits count 
        /// </summary>
        public long RepairKits
        {
            get => repairKits.Value;
            internal set
            {
                if (value < 0)
                {
                    value = 0;
                }

                if (repairKits.Value == value)
                {
                    return;
                }

                repairKits.Value = value;
            }
        }

        /// <summary>
        /// Is time of global sale bigger then curent time
        /// </summary>
        public bool IsGlobalSaleEnabled
        {
            get
            {
                // The sale is expired first so that one past its revoke time reads as disabled.
                // For example, a revoke time of 1000 at actual time 1200 becomes -1, and this
                // returns false.
                CheckGlobalSaleValidity();
                return GlobalSaleRevokeTime > 0;
            }
        }

        /// <summary>
        /// Shop items
        /// </summary>
        public IList<ShopItem> ShopItems => shopItems.ToImmutable();

        public IList<ShopSale> ShopSales => shopSales.ToImmutable();

        /// <summary>
        /// Rise events soft currency changed 
        /// </summary>
        public IObservable<CurrencyAmount> OnSoftCurrencyChanged => softCurrency;

        /// <summary>
        /// Rise events hard currency changed 
        /// </summary>
        public IObservable<CurrencyAmount> OnHardCurrencyChanged => hardCurrency;

        /// <summary>
        /// Rise event after chest key count changed 
        /// </summary>
        public IObservable<PLong> OnChestKeysCountChanged => chestKeys;

        /// <summary>
        /// Rise event after repair kit count changed
        /// </summary>
        public IObservable<PLong> OnRepairKitsCountChanged => repairKits;

        /// <summary>
        /// Shop items initialize 
        /// </summary>
        /// <param name="playerId">Player id</param>
        internal void InitializeShopItems(string playerId)
        {
            // Builds one ShopItem for playerId from each config entry and appends it to shopItems
            // without clearing the list first, so each call adds another full set.
            ShopItemsDataContainer containers = config.collections.shopItems;

            List<ShopItem> iapShopItems = new List<ShopItem>();

            foreach (ShopItem.ShopItemData container in containers)
            {
                ShopItem shopItem = new ShopItem(container, playerId);
                shopItems.Add(shopItem);

                // Items with an IAP name go into shopItemsWithIapId as well as into the full list.
                if (!string.IsNullOrEmpty(shopItem.IapName))
                {
                    iapShopItems.Add(shopItem);
                }
            }

            // Sorts ascending by index; for example, indices 3, 1, 2 become 1, 2, 3.
            shopItems.Sort((x, y) => x.index - y.index);

            // iapShopItems is filled in config order and never sorted, so this array can be
            // ordered differently from shopItems.
            shopItemsWithIapId = iapShopItems.ToArray();

            shopSales.AddRange(config.collections.shopSales);
        }

        /// <summary>
        /// Counters and sale values are written as strings and the two sub-modules as nested
        /// objects, under the keys InitializeFromSave reads back.
        /// </summary>
        public JSONNode ToJSON()
        {
            return new JSONObject()
            {
                [softCurrencyKey] = softCurrency.Value.ToString(), 
                [hardCurrencyKey] = hardCurrency.Value.ToString(), 
                [globalSalePowerKey] = pGlobalSalePower.ToString(), 
                [globalSaleRevokeDateKey] = pGlobalSaleRevokeTime.ToString(), 
                [chestKeysKey] = chestKeys.ToString(), 
                [repairKitsKey] = repairKits.ToString(),
                [dailyBonusKey] = ((IEncodable)DailyBonusManager).ToJSON(),
                [subscriptionKey] = ((IEncodable)SubscriptionModule).ToJSON(),
            };
        }

        /// <summary>
        /// A linear search that returns the first item with a matching id, or null when none
        /// matches or InitializeShopItems has not run.
        /// </summary>
        public ShopItem GetShopItemById(int id)
        {
            foreach (var shopItem in shopItems)
            {
                if (shopItem.id == id)
                {
                    return shopItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Check validation of global sale
        /// If revoke time expired, deactivate sale 
        /// </summary>
        public void CheckGlobalSaleValidity()
        {
            // A negative revoke time means no sale is running, so there is nothing to expire.
            if (GlobalSaleRevokeTime < 0)
            {
                return;
            }

            // The sale ends only once the time is strictly past the revoke time; when the two are
            // equal it stays on.
            long actualTime = TimeModule.ActualTime;
            if (actualTime > GlobalSaleRevokeTime)
            {
                GlobalSaleRevokeTime = -1;
                GlobalSalePower = 0;
            }
        }

        /// <summary>
        /// Initialize from config
        /// </summary>
        /// <param name="repository">providers repository</param>
        private void FirstInitialize(IProvidersRepository repository)
        {
            // Config start values are written straight to the reactive properties, bypassing the
            // clamping setters. The sale power keeps the default value of its type.
            softCurrency.Value = config.data.initialSoftCurrency;
            hardCurrency.Value = config.data.initialHardCurrency;
            GlobalSaleRevokeTime = -1;
            chestKeys.Value = config.data.initialChestKeyCount;
            repairKits.Value = config.data.initialRepairKitsCount;

            // Null save nodes tell both sub-modules to start fresh, so SubscriptionModule begins
            // with no current subscription and a bonus end of 0.
            DailyBonusManager = new DailyBonusManager(config.data.dailyBonusData, repository, null);
            SubscriptionModule = new SubscriptionModule(config.data.subscriptionModule, config.collections.shopSubscription, repository, null);
        }

        /// <summary>
        /// Initialize from save
        /// </summary>
        /// <param name="saveData">saveData</param>
        /// <param name="repository">providers repository</param>
        private void InitializeFromSave(JSONNode saveData, IProvidersRepository repository)
        {
            // The strings written by ToJSON are parsed back into the backing fields rather than
            // through the setters, so no clamping happens on load.
            softCurrency.Value = new CurrencyAmount(saveData[softCurrencyKey].Value, false);
            hardCurrency.Value = new CurrencyAmount(saveData[hardCurrencyKey].Value, false);
            pGlobalSalePower = PFloat.Parse(saveData[globalSalePowerKey].Value);
            pGlobalSaleRevokeTime = PLong.Parse(saveData[globalSaleRevokeDateKey].Value);
            chestKeys.Value = PLong.Parse(saveData[chestKeysKey].Value);
            repairKits.Value = PLong.Parse(saveData[repairKitsKey].Value);

            // Each sub-module receives its own nested node and restores its state from it.
            DailyBonusManager = new DailyBonusManager(config.data.dailyBonusData, repository, saveData[dailyBonusKey]);
            SubscriptionModule = new SubscriptionModule(config.data.subscriptionModule, config.collections.shopSubscription, repository, saveData[subscriptionKey]);
        }
    }
}
