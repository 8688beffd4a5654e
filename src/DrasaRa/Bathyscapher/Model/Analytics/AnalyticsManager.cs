/*
 * Turns game actions into analytics events and user-profile updates for AppMetrica, all through
 * one lazily created AnalyticsManager. Most events start from GenerateBasicParameters, which holds
 * the player id and config version. They then nest dictionaries keyed by category and item id,
 * ending in a snapshot of wallet, day, session and journey values. Those values are read from
 * GameController, the gaming state and the chronometer, core-defaults and clans features. Counter
 * and attribute changes go into one shared userProfile object and reach the service only when
 * ReportUserProfile sends it. The class also implements IAnalyticsAdapter, so other game-core code
 * can post events and counters along the same path.
 */
using System;
using System.Collections.Generic;
using TorroLor;
using TorroLor.RENRIREN.Modules.Purchasing;
using UnityEngine.Purchasing;
using DrasaRa.Bathyscapher.Model.Gaming;
using TorroLor.GameCore.Graphic;
using TorroLor.Utils;
using UnityEngine;
using DrasaRa.Bathyscapher.Model.Gaming.Chests;
using TorroLor.GameCore.Features;
using TorroLor.GameCore.Features.CoreDefaults;
using TorroLor.GameCore.Features.CoreDefaults.Analytics;
using TorroLor.GameCore;
using TorroLor.Clans;
using TorroLor.Clans.Model;
using DrasaRa.Bathyscapher.Model.Gaming.Artifacts;
using DrasaRa.Bathyscapher.ViewModel.Amounts; 
using DrasaRa.Common; 
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;
using DrasaRa.Bathyscapher.Model.Core;
using DrasaRa.Bathyscapher.Model.Properties;
using DrasaRa.Bathyscapher.Model.Shoping;

namespace DrasaRa.Bathyscapher.Model.Analytics
{
    /// <summary>
    /// Single analytics entry point. Every public method builds a payload from live game state at
    /// the moment of the call, so it must be called after the state change it describes.
    /// </summary>
    public class AnalyticsManager : IAnalyticsAdapter
    {
        /// <summary>
        /// Set on the first read of Instance and never reassigned in this class.
        /// </summary>
        private static AnalyticsManager instance = null;

        /// <summary>
        /// Lazy accessor. The first read runs the private constructor and later reads return the
        /// same object, so every caller shares one userProfile and its accumulated counters.
        /// </summary>
        public static AnalyticsManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AnalyticsManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// Reads GameController.Instance on each access rather than keeping a copy, so payloads
        /// always reflect the controller's current state.
        /// </summary>
        private GameController GameController
        {
            get
            {
                return GameController.Instance;
            }
        }

        /// <summary>
        /// Gaming state used for journey distance, bathyscaphe parts and the first-start and
        /// session-start timestamps.
        /// </summary>
        private IGamingState GamingState
        {
            get
            {
                return GameController.GamingManager.State;
            }
        }

        /// <summary>
        /// Fetches AppMetrica.Instance on first use and keeps it in the metrica field. Event calls
        /// go through this property, while ReportUserProfile calls AppMetrica.Instance directly.
        /// </summary>
        private IYandexAppMetrica Metrica
        {
            get
            {
                if (metrica == null)
                {
                    metrica = AppMetrica.Instance;
                }

                return metrica;
            }
        }

        /// <summary>
        /// Returns the coreDefaultsFeature field when it is set, otherwise looks the feature up
        /// through BBGC.Features on each access. The chronometer and clans properties below follow
        /// the same pattern.
        /// </summary>
        private TorroLor.GameCore.Features.CoreDefaults.CoreDefaultsFeature CoreDefaultsFeature
        {
            get
            {
                return coreDefaultsFeature ?? BBGC.Features.GetFeature<TorroLor.GameCore.Features.CoreDefaults.CoreDefaultsFeature>();
            }
        }

        private TorroLor.GameCore.Features.Chronometer.ChronometerFeature ChronometerFeature
        {
            get
            {
                return chronometerFeature ?? BBGC.Features.GetFeature<TorroLor.GameCore.Features.Chronometer.ChronometerFeature>();
            }
        }

        private TorroLor.GameCore.Features.Clans.ClansFeature ClansFeature
        {
            get
            {
                return clansFeature ?? BBGC.Features.GetFeature<TorroLor.GameCore.Features.Clans.ClansFeature>();
            }
        }

        /// <summary>
        /// Seconds elapsed since the first start (chronometer time minus
        /// GamingState.FirstStartTime), converted by TimeUtils.SecondsToFullDays. For example, an
        /// actual time of 1,000,200,000 and a first start of 1,000,000,000 give 200,000 seconds to
        /// convert.
        /// </summary>
        private int TotalNumberOfDays
        {
            get
            {
                return TimeUtils.SecondsToFullDays(ChronometerFeature.ActualTime - GamingState.FirstStartTime);
            }
        }

        /// <summary>
        /// Same elapsed-seconds difference as TotalNumberOfDays, converted by
        /// TimeUtils.SecondsToFullMinutes. It is reported under totalLifeTimeInMinutesKey.
        /// </summary>
        private int TotalNumberOfMinutes
        {
            get
            {
                return TimeUtils.SecondsToFullMinutes(ChronometerFeature.ActualTime - GamingState.FirstStartTime);
            }
        }

        /// <summary>
        /// Session counter kept by the core-defaults feature. Many events attach it under
        /// currentSessionKey.
        /// </summary>
        private long SessionsCount
        {
            get
            {
                return CoreDefaultsFeature.SessionsCount;
            }
        }

        /// <summary>
        /// Private so that instances come only from Instance. The profile created here is reused by
        /// every counter and attribute call for the lifetime of the singleton.
        /// </summary>
        private AnalyticsManager()
        {
            userProfile = new YandexAppMetricaUserProfile();
        }

        /// <summary>
        /// Guard so the post-install event is sent at most once per saved state. When
        /// GamingState.PostInstallReported is true, nothing is reported.
        /// </summary>
        public void TryPostInstall()
        {
            if (GamingState.PostInstallReported)
            {
                return;
            }

            PostInstall();
        }

        /// <summary>
        /// Origin of an ad request. RequestAdsView turns each value into one of the adsSource label
        /// constants, which become the value sent under adsSourceKey.
        /// </summary>
        public enum AdsSource
        {
            Artifact,
            LuckyWheel,
            Chest,
            KeysPack,
            Rocket
        }

        /// <summary>
        /// How a detail or bathyscaphe was crafted. CraftDetail and CraftBathyscaphe turn it into
        /// the forResources, forHardCurrency or purchaseOfAllResources key of the nested payload.
        /// </summary>
        public enum CraftingType
        {
            ForResources,
            PurchaseOfAllResources,
            ForHardCurrency
        }

        /// <summary>
        /// Booster origin. Booster sends Box under boxKey and any other value under bubbleKey.
        /// </summary>
        public enum BoosterType
        {
            Box,
            Bubble,
        }

        /// <summary>
        /// Tutorial milestones. TutorialStepCompleted maps each one to a label constant sent under
        /// stepKey.
        /// </summary>
        public enum TutorialStep
        {
            FirstScene,
            FirstDive,
            FirstAfloat,
            BathyscapheMove,
            ResourcesMessages,
            ResourcesCollected,
            SaleOfResource,
            LicenseOfDetail,
            CraftOfDetail,
            InstalOfDetail,
            BasicTutorial,
            NewBathyscapheGift,
            NewBathyscapheLicense,
            NewBathyscapheCraft,
            NewBathyscapheTutorial
        }

        /// <summary>
        /// Cache for the Metrica property. It is filled on first use.
        /// </summary>
        private IYandexAppMetrica metrica;
        /// <summary>
        /// Shared profile that collects counters and attributes from many methods until
        /// ReportUserProfile submits it.
        /// </summary>
        private YandexAppMetricaUserProfile userProfile;
        /// <summary>
        /// Optional feature references. While a field is null, the matching property looks the
        /// feature up on each access.
        /// </summary>
        private TorroLor.GameCore.Features.CoreDefaults.CoreDefaultsFeature coreDefaultsFeature;
        private TorroLor.GameCore.Features.Chronometer.ChronometerFeature chronometerFeature;
        private TorroLor.GameCore.Features.Clans.ClansFeature clansFeature;

        /// <summary>
        /// Event names passed as the first argument of ReportEvent. Changing one changes the event
        /// as seen on the analytics side.
        /// </summary>
        private const string postInstall = "Post install";
        private const string startAdsView = "start_ads_view";
        private const string adsView = "ads_view";
        private const string requestAdsView = "request_ads_view";
        private const string adsError = "ads_error";
        private const string noAds = "no_ads";
        private const string purchase = "purchase";
        private const string purchaseData = "purchase_data";
        private const string purchaseWithDiscountData = "purchase_for_discount";
        private const string recipeBought = "recipe_bought";
        private const string recipeCrafted = "recipe_crafted";
        private const string bbaPurchase = "purchase";
        private const string warning = "warning";

        /// <summary>
        /// Parameter labels, mostly in Russian. They are used both as dictionary keys and as values
        /// (ads-source, tutorial-step and reward labels), so editing a string changes the data the
        /// analytics side receives.
        /// </summary>
        private const string mileKey = "миля";
        private const string meterKey = "метр";
        private const string playerIdKey = "player_id";
        private const string countryKey = "страна";
        private const string configVersionKey = "config_version";
        private const string adsPlatformKey = "платформа";
        private const string errorKey = "error";
        private const string amountKey = "количество";
        private const string currentHardCurrencyKey = "текущее кол-во кристаллов";
        private const string currentSoftCurrencyKey = "текущее кол-во золота";
        private const string responseDataKey = "response_data";
        private const string signatureKey = "signature";
        private const string receiptKey = "receipt";
        private const string dayKey = "день";
        private const string harvesterKey = "добыча";
        private const string engineKey = "мотор";
        private const string boosterKey = "бустер";
        private const string holdKey = "трюм";
        private const string bathyscapheKey = "id батискафа";
        private const string detailKey = "id детали";
        private const string levelKey = "уровень";
        private const string resourcesKey = "ресурсы";
        private const string softCurrencyKey = "золото";
        private const string hardCurrencyKey = "кристаллы";
        private const string purchaseOfOxygenKey = "покупка кислорода";
        private const string currentSessionKey = "сессия";
        private const string adsSourceKey = "источник";
        private const string adsSourceArtifactKey = "X2";
        private const string adsSourceChestKey = "сундук";
        private const string adsSourceKeyPackKey = "keys";
        private const string adsSourceLuckyWheelKey = "рулетка";
        private const string adsSourceRocketKey = "ракета";
        private const string unknownKey = "неизвестно";
        private const string codeKey = "code";
        private const string messageKey = "message";
        private const string spentAmountOfCrystalsKey = "потраченное количество кристаллов";
        private const string purchaseOfRepairKey = "покупка поломки";
        private const string repairEndingKey = "окончание ремонта";
        private const string paywallEnabledKey = "встреча камнепада";
        private const string repellerEnabledKey = "егор (пришел)";
        private const string puchaseOfRepellerKey = "егор (прогнали)";
        private const string repellerDisableKey = "егор (ушел)";
        private const string timeSpentInRockfallKey = "время, проведенное в камнепаде";
        private const string totalSessionIimeKey = "время, проведенное в онлайне";
        private const string purchaseOfKeysPackKey = "покупка ключей";
        private const string stormSkipKey = "пропуск шторма";
        private const string stormBeganKey = "встреча шторма";
        private const string purchaseOfResourcesKey = "докупка ресурсов из склада";
        private const string spinLuckyWheelKey = "прокрутка рулетки";
        private const string currentSessionTimeKey = "время, проведенное в онлайне(в данную сессию)";
        private const string totalLifeTimeInMinutesKey = "суммарное время жизни(в минутах)";
        private const string spentCrystalsInGeneralKey = "потраченные кристаллы в общем";
        private const string rewardKey = "награды";
        private const string currentBathyscapheKey = "id текущего батискаф";
        private const string fromRecipeDetailsKey = "из рецепта детали";
        private const string fromRecipeBathyscapheKey = "из рецепта батискафа";
        private const string fromHoldKey = "из склада";
        private const string deviceJbKey = "device_jb";
        private const string deviceNotJbKey = "device_not_jb";
        private const string tutorialKey = "туториал";
        private const string stepKey = "шаг";
        private const string firstSceneKey = "первая сцена";
        private const string firstDiveKey = "затопление города";
        private const string firstAfloatKey = "первое всплытие";
        private const string bathyscapheMoveKey = "обучение погружению";
        private const string resourcesMessagesKey = "сообщения о сборе ресурсов";
        private const string resourcesCollectedKey = "сбор ресурсов";
        private const string saleOfResourceKey = "продажа ресурсов";
        private const string licenseOfDetailKey = "покупка лицензии детали";
        private const string craftOfDetailKey = "крафт детали";
        private const string instalOfDetailKey = "установка детали";
        private const string basicTutorialKey = "основной туториал";
        private const string newBathyscapheGiftKey = "подарок для нового батискафа";
        private const string newBathyscapheLicenseKey = "покупка лицензии нового батискафа";
        private const string newBathyscapheCraftKey = "крафт нового батискафа";
        private const string newBathyscapheTutorialKey = "туториал про новый батискафа";
        private const string purchaseOfArtifactsKey = "покупка артефактов (улучшений)";
        private const string adsArtifactsKey = "X2";
        private const string adsArtifactsForContinueKey = "для продления";
        private const string yesKey = "да";
        private const string noKey = "нет";
        private const string forSoftCurrnecyKey = "за золото";
        private const string forHardCurrnecyKey = "за кристаллы";
        private const string forResourcesKey = "за ресурсы";
        private const string purchaseShopItem = "покупка";
        private const string purchaseShopItemFromAlert = "покупка из алерта";
        private const string purchaseShopItemFromShop = "покупка из магазина";
        private const string purchaseSoftShopItem = "покупка голд-пака";
        private const string unlockDetailKey = "покупка рецепта";
        private const string purchaseOfAllResourcesKey = "докупка всех ресурсов";
        private const string unlockBathyscapheKey = "покупка батискафа";
        private const string craftDetailKey = "крафт детали";
        private const string craftBathyscapheKey = "крафт батискафа";
        private const string timeSpentForQuestKey = "время, проведенное в онлайне для этого квеста";
        private const string chestOpenKey = "открытие сундука";
        private const string chestDropKey = "сбрасывание сундука";
        private const string numberOfCrystalsObtainedKey = "кол-во полученных кристаллов";
        private const string teleportKey = "телепорт";
        private const string goldForTapKey = "золото за тап";
        private const string boxKey = "ящик";
        private const string bubbleKey = "пузырь";
        private const string boostersKey = "бустеры";
        private const string keysKey = "ключи";
        private const string questsKey = "квесты";
        private const string rocketKey = "ракета";
        private const string scaleKey = "scale";
        private const string gameKey = "game";
        private const string clansKey = "clans";

        /// <summary>
        /// Clan profile value: title then id in parentheses. For example, title "Deep" and id 42
        /// give "Deep(42)".
        /// </summary>
        private const string clansFormat = "{0}({1})";
        /// <summary>
        /// Format for the first-start and last-start profile strings, for example "2000-01-31
        /// 13:05:09".
        /// </summary>
        private const string dateFormat = "yyyy-MM-dd HH:mm:ss";
        private const string invalidEpochKey = "invalid_epoch";

        /// <summary>
        /// Keys of the raw purchase event built by SendBBAPurchaseEvent.
        /// </summary>
        private const string bbaAmountKey = "amount";
        private const string productIdKey = "product_id";

        /// <summary>
        /// Key wrapping the code-to-message map in WarningGameInitError.
        /// </summary>
        private const string gameInitErrorKey = "game_init_error";

        /// <summary>
        /// Sends only the player id, without config version, using the indexer, then tells the
        /// gaming manager.
        /// </summary>
        private void PostInstall()
        {
            var data = new Dictionary<string, object>();

            data[playerIdKey] = GameController.PlayerId;

            Metrica.ReportEvent(postInstall, data);
            // Runs after ReportEvent so the manager is told about the report only once it has been
            // handed to the service.
            GameController.GamingManager.OnPostInstallReported();
        }

        //---------------------------------------------------------
        //Инфографика
        //---------------------------------------------------------
        #region Инфографика
        //Показ рекламного баннера просмотр
        public void StartAdsView(string platform)
        {
            // Ad start event: basic parameters plus the current locale and the ad platform name
            // given by the caller.
            var parametres = GenerateBasicParameters();
            // The locale is read through FeatureStorageUtils.RENRIREN on the game features at call
            // time.
            parametres.Add(countryKey, FeatureStorageUtils.RENRIREN(BBGC.Features).CurrentLocale);
            parametres.Add(adsPlatformKey, platform);
            Metrica.ReportEvent(startAdsView, parametres);
        }

        //Реклама посмотрена
        public void AdsView(string platform)
        {
            var parametres = GenerateBasicParameters();
            parametres.Add(countryKey, FeatureStorageUtils.RENRIREN(BBGC.Features).CurrentLocale);
            parametres.Add(adsPlatformKey, platform);
            // Adds 1 to the ad-view counter in the shared profile. The counter is only sent later
            // by ReportUserProfile, while the event below is sent now.
            userProfile.Apply(YandexAppMetricaAttribute.CustomCounter("Просмотр рекламы").WithDelta(1));
            Metrica.ReportEvent(adsView, parametres);
        }

        //Собитие "запрос/показ рекламного баннера клиетом"
        public void RequestAdsView(AdsSource source)
        {
            // Sends the ad-request event with a readable source label.
            var parametres = GenerateBasicParameters();

            // Every switch branch overwrites this initial value, so the empty string is never
            // sent.
            string sourceToPass = "";
            switch (source)
            {
                case (AdsSource.Artifact):
                    sourceToPass = adsSourceArtifactKey;
                    break;
                case (AdsSource.Chest):
                    sourceToPass = adsSourceChestKey;
                    break;
                case (AdsSource.KeysPack):
                    sourceToPass = adsSourceKeyPackKey;
                    break;
                case (AdsSource.LuckyWheel):
                    sourceToPass = adsSourceLuckyWheelKey;
                    break;
                case (AdsSource.Rocket):
                    sourceToPass = adsSourceRocketKey;
                    break;
                // Covers integers cast to AdsSource outside the declared values, which are then
                // reported as unknownKey.
                default:
                    sourceToPass = unknownKey;
                    break;
            }
            parametres.Add(adsSourceKey, sourceToPass);
            Metrica.ReportEvent(requestAdsView, parametres);
        }

        //Событие "Ошибка при показе рекламного баннера"
        public void AdsError(string error)
        {
            // Sends the error text as given. A null error is added to the dictionary as a null
            // value.
            var parametres = GenerateBasicParameters();
            parametres.Add(errorKey, error);
            Metrica.ReportEvent(adsError, parametres);

        }

        //Событие "нет рекламы для регона"
        public void NoAds()
        {
            // Same locale lookup as StartAdsView, without a platform.
            var parametres = GenerateBasicParameters();
            parametres.Add(countryKey, FeatureStorageUtils.RENRIREN(BBGC.Features).CurrentLocale);
            Metrica.ReportEvent(noAds, parametres);
        }

        //Событие "покупка в магазине"
        public void PurchaseShopItem(ShopItem shopItem, PurchaseAnswer answer, bool fromAlert = false)
        {
            // The raw purchase event is sent before the readable one. For soft-currency items a
            // third, gold-pack event follows, so one purchase can produce up to three events.
            SendBBAPurchaseEvent(shopItem, answer);
            SendReadablePurchaseEvent(shopItem, fromAlert);

            // Calls PurchaseSoftCurrencyShopItem on the singleton, which is this same object.
            if (shopItem.IsSoft)
            {
                Instance.PurchaseSoftCurrencyShopItem(shopItem, fromAlert);
            }
        }

        /// <summary>
        /// Raw purchase event with amount, product id and store response data.
        /// </summary>
        void SendBBAPurchaseEvent(ShopItem shopItem, PurchaseAnswer answer)
        {
            // Returns without reporting when there is no item.
            if (shopItem == null)
            {
                return; //Это невозможно
            }

            var parametres = new Dictionary<string, object>();
            // The amount is the item's TaxFreeEquivalent and the product id is its IapName.
            parametres.Add(bbaAmountKey, shopItem.TaxFreeEquivalent);
            parametres.Add(productIdKey, shopItem.IapName);

            // Only an AndroidPurchaseAnswer carries responseData and signature. Any other answer
            // type, or null, makes the method return, so no raw purchase event is sent for it.
            var responce = answer as AndroidPurchaseAnswer;

            if (responce == null)
            {
                return;
            }

            parametres.Add(responseDataKey, responce.responseData);
            parametres.Add(signatureKey, responce.signature);

            Metrica.ReportEvent(purchase, parametres);

        }

        void SendReadablePurchaseEvent(ShopItem shopItem, bool fromAlert)
        {
            // Builds {basic params, fromShop or fromAlert label: {iap: {day, session}}} and
            // reports it as purchaseShopItem.
            var parametres = GenerateBasicParameters();
            var basicParametres = new Dictionary<string, object>();
            var purchaseData = new Dictionary<string, object>();

            // The day count is sent as a string here.
            basicParametres.Add(dayKey, TotalNumberOfDays.ToString());
            basicParametres.Add(currentSessionKey, SessionsCount);

            // The inner key is the item's iap field, whereas the gold-pack event keys by index.
            purchaseData.Add(shopItem.iap, basicParametres);
            parametres.Add(fromAlert ? purchaseShopItemFromAlert : purchaseShopItemFromShop, purchaseData);

            Metrica.ReportEvent(purchaseShopItem, parametres);
        }

        //покупка за мягкую валюту в магазине
        public void PurchaseSoftCurrencyShopItem(ShopItem shopItem, bool fromAlert = false)
        {
            // Gold-pack event: {basic params, fromShop or fromAlert label: {index: {day, soft
            // balance, hard balance}}}.
            var parametres = GenerateBasicParameters();
            var basicParametres = new Dictionary<string, object>();
            var purchaseData = new Dictionary<string, object>();

            basicParametres.Add(dayKey, TotalNumberOfDays.ToString());
            basicParametres.Add(currentSoftCurrencyKey, AmountUtils.ToPrettyString(GameController.ShopingManager.State.SoftCurrency));
            // Hard currency is formatted with "0.", which rounds to a whole number without a
            // decimal point, for example 12.6 becomes "13". The same format is used throughout
            // this class.
            basicParametres.Add(currentHardCurrencyKey, GameController.ShopingManager.State.HardCurrency.value.Value.ToString("0."));

            // Keyed by the shop item's index rather than its iap name.
            purchaseData.Add(shopItem.index.ToString(), basicParametres);
            parametres.Add(fromAlert ? purchaseShopItemFromAlert : purchaseShopItemFromShop, purchaseData);

            // Only packs sold for crystals add their hard-currency price to the gold-pack counter
            // in the profile.
            if (shopItem.IsSoldForHardCurrency)
            {
                userProfile.Apply(YandexAppMetricaAttribute.CustomCounter("Кристаллы на голд-паки").WithDelta(shopItem.priceHardCurrency.value.Value));
            }

            Metrica.ReportEvent(purchaseSoftShopItem, parametres);
        }

        //Разблокировка детали (покупка рецепта)
        public void UnlockDetail(Detail detail, bool forHardCurency)
        {
            // Example for engine detail 7 bought for gold: {player_id, config_version, engineKey:
            // {"7": {forSoftCurrnecyKey: store snapshot}}}.
            var parametres = GenerateBasicParameters();
            var data = new Dictionary<string, object>();
            var detailIdData = new Dictionary<string, object>();
            var storeParameters = GetBasicStoreParameters();

            if (forHardCurency)
            {
                detailIdData.Add(forHardCurrnecyKey, storeParameters);
            }
            else
            {
                detailIdData.Add(forSoftCurrnecyKey, storeParameters);
            }

            data.Add(detail.Id.ToString(), detailIdData);
            // The outer key is the part type label returned by GetDetailTypeKey.
            parametres.Add(GetDetailTypeKey(detail), data);

            Metrica.ReportEvent(unlockDetailKey, parametres);
        }

        //Событие "крафт детали"
        public void CraftDetail(Detail detail, CraftingType type)
        {
            // Same nesting as UnlockDetail, but the innermost key names the crafting type instead
            // of the currency.
            var parametres = GenerateBasicParameters();
            var data = new Dictionary<string, object>();
            var detailIdData = new Dictionary<string, object>();
            var storeParameters = GetBasicStoreParameters();

            switch (type)
            {
                case CraftingType.ForResources:
                    detailIdData.Add(forResourcesKey, storeParameters);
                    break;
                case CraftingType.ForHardCurrency:
                    detailIdData.Add(forHardCurrnecyKey, storeParameters);
                    break;
                case CraftingType.PurchaseOfAllResources:
                    detailIdData.Add(purchaseOfAllResourcesKey, storeParameters);
                    break;
                // Reached only for integers cast to CraftingType outside the declared values.
                default:
                    detailIdData.Add(unknownKey, storeParameters);
                    break;
            }


            data.Add(detail.Id.ToString(), detailIdData);
            parametres.Add(GetDetailTypeKey(detail), data);

            Metrica.ReportEvent(craftDetailKey, parametres);
        }

        //Событие "Разблокировка батискафа"
        public void UnlockBathyscaphe(int id_bathyscaphe, bool forHardCurency)
        {
            // Unlike detail events there is no type level: the bathyscaphe id sits directly beside
            // the basic parameters, holding a currency-keyed store snapshot.
            var parametres = GenerateBasicParameters();
            var data = new Dictionary<string, object>();
            var storeParameters = GetBasicStoreParameters();

            if (forHardCurency)
            {
                data.Add(forHardCurrnecyKey, storeParameters);
            }
            else
            {
                data.Add(forSoftCurrnecyKey, storeParameters);
            }

            parametres.Add(id_bathyscaphe.ToString(), data);
            Metrica.ReportEvent(unlockBathyscapheKey, parametres);
        }

        //Событие "Крафт батискафа"
        public void CraftBathyscaphe(int id_bathyscaphe, CraftingType type)
        {
            // Same shape as UnlockBathyscaphe, with the crafting type as the inner key.
            var parametres = GenerateBasicParameters();
            var data = new Dictionary<string, object>();
            var storeParameters = GetBasicStoreParameters();

            switch (type)
            {
                case CraftingType.ForResources:
                    data.Add(forResourcesKey, storeParameters);
                    break;
                case CraftingType.ForHardCurrency:
                    data.Add(forHardCurrnecyKey, storeParameters);
                    break;
                case CraftingType.PurchaseOfAllResources:
                    data.Add(purchaseOfAllResourcesKey, storeParameters);
                    break;
                default:
                    data.Add(unknownKey, storeParameters);
                    break;
            }

            parametres.Add(id_bathyscaphe.ToString(), data);
            Metrica.ReportEvent(craftBathyscapheKey, parametres);
        }

        #endregion

        #region Passability Events

        /// <summary>
        /// The reward name sits at the top level, and the step number keys a dictionary with total
        /// crystals spent on the wheel and the current crystal balance.
        /// </summary>
        public void SpinLuckyWheel(CurrencyAmount spentCrystalsInGeneral, int step, string nameReward)
        {
            var data = GenerateBasicParameters();
            var stepParam = new Dictionary<string, object>();

            stepParam.Add(spentCrystalsInGeneralKey, spentCrystalsInGeneral.value.Value.ToString("0."));
            stepParam.Add(currentHardCurrencyKey, GameController.ShopingManager.State.HardCurrency.value.Value.ToString("0."));
            data.Add(rewardKey, nameReward);
            data.Add(step.ToString(), stepParam);

            Metrica.ReportEvent(spinLuckyWheelKey, data);
        }
        #endregion

        #region Resources Events

        /// <summary>
        /// Crystal purchase of a missing resource. id_detail and id_bathyscaphe use 0 to mean "not
        /// given".
        /// </summary>
        public void PurchaseOfResources(int idResource, CurrencyAmount spent, int id_detail = 0, int id_bathyscaphe = 0)
        {
            var data = GenerateBasicParameters();
            var resourceId = new Dictionary<string, object>();
            var detailData = new Dictionary<string, object>();

            // The day is sent as a number here, not a string.
            detailData.Add(dayKey, TotalNumberOfDays);
            detailData.Add(currentSessionKey, SessionsCount);
            // Spent crystals use plain ToString, so fractional digits are kept, unlike the rounded
            // balance on the next line.
            detailData.Add(spentAmountOfCrystalsKey, spent.value.Value.ToString());
            detailData.Add(currentHardCurrencyKey, GameController.ShopingManager.State.HardCurrency.value.Value.ToString("0."));
            // Records which bathyscaphe is active at the time of purchase.
            detailData.Add(currentBathyscapheKey, GamingState.BathyscapheModule.Bathyscaphe.Id.ToString());


            // A detail id takes precedence. For example, id_detail 5 with id_bathyscaphe 3 reports
            // detailKey 5 and ignores the bathyscaphe. With both at 0, neither id is added.
            if (id_detail != 0)
            {
                detailData.Add(detailKey, id_detail);
            }
            else if (id_bathyscaphe != 0)
            {
                detailData.Add(bathyscapheKey, id_bathyscaphe);
            }

            resourceId.Add(idResource.ToString(), detailData);

            // Uses the same precedence to choose the outer key: detail recipe, then bathyscaphe
            // recipe, otherwise the hold.
            if (id_detail != 0)
            {
                data.Add(fromRecipeDetailsKey, resourceId);
            }
            else if (id_bathyscaphe != 0)
            {
                data.Add(fromRecipeBathyscapheKey, resourceId);
            }
            else
            {
                data.Add(fromHoldKey, resourceId);
            }

            // Adds the spent crystals to the profile counter whichever branch was taken.
            userProfile.Apply(YandexAppMetricaAttribute.CustomCounter("Докупка ресурсов за кристаллы").WithDelta(spent.value.Value));

            Metrica.ReportEvent(purchaseOfResourcesKey, data);
        }

        #endregion Resources Events

        #region Repair Events
        /// <summary>
        /// Repair purchase: spent crystals and balance, plus a repair-spending counter in the
        /// profile.
        /// </summary>
        public void PurchaseOfRepair(CurrencyAmount spent)
        {
            var data = GenerateBasicParameters();

            data.Add(spentAmountOfCrystalsKey, spent.value.Value.ToString());
            data.Add(currentHardCurrencyKey, GameController.ShopingManager.State.HardCurrency.value.Value.ToString("0."));

            userProfile.Apply(YandexAppMetricaAttribute.CustomCounter("Кристаллы, потраченные на поломку").WithDelta(spent.value.Value));

            Metrica.ReportEvent(purchaseOfRepairKey, data);
        }
        #endregion Repair Events

        #region Paywall and Repelled Events

        /// <summary>
        /// Sends only the basic parameters, under the repairEndingKey event name.
        /// </summary>
        public void PaywallDisabled()
        {
            var data = GenerateBasicParameters();

            Metrica.ReportEvent(repairEndingKey, data);
        }

        /// <summary>
        /// The rockfall duration is forwarded exactly as the caller measured it, next to the
        /// chronometer's total online time and current session time.
        /// </summary>
        public void PaywallEnabled(long timeSpentInRockfall)
        {
            var data = GenerateBasicParameters();

            data.Add(dayKey, TotalNumberOfDays);
            data.Add(currentSessionKey, SessionsCount);
            data.Add(totalSessionIimeKey, ChronometerFeature.OnlineTime);
            data.Add(currentSessionTimeKey, ChronometerFeature.SessionTime);
            data.Add(timeSpentInRockfallKey, timeSpentInRockfall);

            Metrica.ReportEvent(paywallEnabledKey, data);
        }

        /// <summary>
        /// Sends spent crystals and balance only. No profile counter is applied here.
        /// </summary>
        public void PurchaseOfRepeller(CurrencyAmount spent)
        {
            var data = GenerateBasicParameters();

            data.Add(spentAmountOfCrystalsKey, spent.value.Value.ToString());
            data.Add(currentHardCurrencyKey, GameController.ShopingManager.State.HardCurrency.value.Value.ToString("0."));

            Metrica.ReportEvent(puchaseOfRepellerKey, data);
        }

        /// <summary>
        /// Same payload as RepellerEnabled; only the event name differs.
        /// </summary>
        public void RepellerDisable()
        {
            var data = GenerateBasicParameters();

            data.Add(dayKey, TotalNumberOfDays);
            data.Add(currentSessionKey, SessionsCount);
            data.Add(totalSessionIimeKey, ChronometerFeature.OnlineTime);
            data.Add(currentSessionTimeKey, ChronometerFeature.SessionTime);

            Metrica.ReportEvent(repellerDisableKey, data);
        }

        /// <summary>
        /// Day, session and both online-time values from the chronometer, with no extra data.
        /// </summary>
        public void RepellerEnabled()
        {
            var data = GenerateBasicParameters();

            data.Add(dayKey, TotalNumberOfDays);
            data.Add(currentSessionKey, SessionsCount);
            data.Add(totalSessionIimeKey, ChronometerFeature.OnlineTime);
            data.Add(currentSessionTimeKey, ChronometerFeature.SessionTime);

            Metrica.ReportEvent(repellerEnabledKey, data);
        }
        #endregion Paywall and Repelled Events

        #region Keys Events
        /// <summary>
        /// Sends only the current crystal balance; the pack price is not passed in.
        /// </summary>
        public void PurchaseOfKeysPack()
        {
            var data = GenerateBasicParameters();

            data.Add(currentHardCurrencyKey, GameController.ShopingManager.State.HardCurrency.value.Value.ToString("0."));

            Metrica.ReportEvent(purchaseOfKeysPackKey, data);
        }
        #endregion Keys Events

        #region Wind Events
        /// <summary>
        /// Spent crystals and balance, plus a storm-spending counter in the profile.
        /// </summary>
        public void StormSkip(CurrencyAmount spent)
        {
            var data = GenerateBasicParameters();

            data.Add(dayKey, TotalNumberOfDays);
            data.Add(currentSessionKey, SessionsCount);
            data.Add(spentAmountOfCrystalsKey, spent.value.Value.ToString());
            data.Add(currentHardCurrencyKey, GameController.ShopingManager.State.HardCurrency.value.Value.ToString("0."));

            userProfile.Apply(YandexAppMetricaAttribute.CustomCounter("Кристаллы, потраченные на шторм").WithDelta(spent.value.Value));

            Metrica.ReportEvent(stormSkipKey, data);
        }

        /// <summary>
        /// Reports the journey's Kilometers value under mileKey, together with the life time in
        /// minutes and the current session time.
        /// </summary>
        public void StormBegan()
        {
            var data = GenerateBasicParameters();

            data.Add(dayKey, TotalNumberOfDays);
            data.Add(currentSessionKey, SessionsCount);
            data.Add(mileKey, GamingState.Journey.Kilometers);
            data.Add(totalLifeTimeInMinutesKey, TotalNumberOfMinutes);
            data.Add(currentSessionTimeKey, ChronometerFeature.SessionTime);

            Metrica.ReportEvent(stormBeganKey, data);
        }
        #endregion Wind Events

        #region Warning Events
		/// <summary>
		/// Uses the indexer, so a repeated key would overwrite rather than throw. The year is sent
		/// under invalidEpochKey inside the generic warning event.
		/// </summary>
		internal void WarningInvalidEpoch(int year)
        {
            var data = GenerateBasicParameters();

            data[invalidEpochKey] = year;
            Metrica.ReportEvent(warning, data);
        }

        /// <summary>
        /// Carries no basic parameters. It reports {gameInitErrorKey: {code as string: message}}
        /// under the shared warning event name.
        /// </summary>
        internal void WarningGameInitError(long code, string message)
        {
            var data = new Dictionary<string, object>();
            var messageData = new Dictionary<string, object>();

            messageData.Add(code.ToString(), message);
            data.Add(gameInitErrorKey, messageData);
            Metrica.ReportEvent(warning, data);
        }
        #endregion Warning Events

        #region Rocket Events
        /// <summary>
        /// Sends the reward name from the EffectReward together with day, session and distance.
        /// </summary>
        public void Rocket(EffectReward effectReward)
        {
            var parameters = GenerateBasicParameters();

            parameters.Add(dayKey, TotalNumberOfDays);
            parameters.Add(currentSessionKey, SessionsCount);
            parameters.Add(mileKey, GamingState.Journey.Kilometers);
            parameters.Add(rewardKey, effectReward.name);

            Metrica.ReportEvent(rocketKey, parameters);
        }
        #endregion Rocket Events


        #region Booster Events

        /// <summary>
        /// Returns without reporting when reward is null.
        /// </summary>
        public void Booster(Reward reward, BoosterType type)
        {
            if(reward == null)
            {
                return;
            }

            var parameters = GenerateBasicParameters();
            var typeName = new Dictionary<string, object>();

            typeName.Add(mileKey, GamingState.Journey.Kilometers);

            string rewardType;

            switch (reward.type)
            {
                case RewardType.Soft:
                    rewardType = softCurrencyKey;
                    break;
                case RewardType.Hard:
                    rewardType = hardCurrencyKey;
                    break;
                case RewardType.Effect:
                    // Effect rewards are cast to EffectReward and named through the
                    // configuration's effect collection via GetEffectName.
                    rewardType = GetEffectName((reward as EffectReward).effectId);
                    break;
                case RewardType.Keys:
                    rewardType = keysKey;
                    break;
                case RewardType.Resource:
                    rewardType = resourcesKey;
                    break;
                default:
                    rewardType = unknownKey;
                    break;
            }

            typeName.Add(rewardKey, rewardType);

            // The reward label and distance are nested under boxKey or bubbleKey.
            parameters.Add(type == BoosterType.Box ? boxKey : bubbleKey, typeName);

            Metrica.ReportEvent(boostersKey, parameters);
        }
        #endregion Booster Events

        #region Chest Events

        /// <summary>
        /// Builds {basic params, chest name: {day, distance, harvester id, optional rewards}}.
        /// </summary>
        public void ChestOpen(IChest chest)
        {
            var data = GenerateBasicParameters();
            var chestData = new Dictionary<string, object>();

            chestData.Add(dayKey, TotalNumberOfDays);
            chestData.Add(mileKey, GamingState.Journey.Kilometers);
            chestData.Add(harvesterKey, GamingState.BathyscapheModule.Bathyscaphe.Harvester.Id);

            // Optional fields are added only for the reward kinds the chest actually contains; the
            // crystal amount is rounded with "0.".
            if (chest.Reward.HasHardCurrencyReward)
            {
                chestData.Add(numberOfCrystalsObtainedKey, (chest.Reward.HardCurrency.value.Value.ToString("0.")));
            }

            if (chest.Reward.HasEffectReward)
            {
                chestData.Add(rewardKey, goldForTapKey);
            }

            if (chest.Reward.HasTeleportReward)
            {
                chestData.Add(rewardKey, teleportKey);
            }

            // Keyed by the chest's Name, so chests with the same name share one key on the
            // analytics side.
            data.Add(chest.Name, chestData);

            Metrica.ReportEvent(chestOpenKey, data);
        }

        /// <summary>
        /// Same nesting as ChestOpen, limited to day and distance.
        /// </summary>
        public void ChestDrop(IChest chest)
        {
            var data = GenerateBasicParameters();

            var chestData = new Dictionary<string, object>();

            chestData.Add(dayKey, TotalNumberOfDays);
            chestData.Add(mileKey, GamingState.Journey.Kilometers);

            data.Add(chest.Name, chestData);

            Metrica.ReportEvent(chestDropKey, data);
        }
        #endregion Chest Events

        #region Quests Events

        /// <summary>
        /// The quest id keys a dictionary with day, session, distance and the time the caller
        /// measured.
        /// </summary>
        public void QuestCompleted(int id, long time)
        {
            var data = GenerateBasicParameters();
            var questParametres = new Dictionary<string, object>();

            questParametres.Add(dayKey, TotalNumberOfDays);
            questParametres.Add(currentSessionKey, SessionsCount);
            questParametres.Add(mileKey, GamingState.Journey.Kilometers);
            // The quest time is sent as a string.
            questParametres.Add(timeSpentForQuestKey, time.ToString());

            data.Add(id.ToString(), questParametres);

            Metrica.ReportEvent(questsKey, data);
        }

        #endregion

        #region Oxygen Events

        /// <summary>
        /// The oxygen price is used only for the profile counter; the event itself carries only
        /// day, session and balance.
        /// </summary>
        public void PurchaseOfOxygen(CurrencyAmount amount)
        {
            var data = GenerateBasicParameters();

            data.Add(dayKey, TotalNumberOfDays);
            data.Add(currentSessionKey, SessionsCount);
            data.Add(currentHardCurrencyKey, GameController.ShopingManager.State.HardCurrency.value.Value.ToString("0."));

            userProfile.Apply(YandexAppMetricaAttribute.CustomCounter("Кристаллы за кислород").WithDelta(amount.value.Value));

            Metrica.ReportEvent(purchaseOfOxygenKey, data);
        }

        #endregion

        #region Artifacts Events

        /// <summary>
        /// Ads artifacts and purchased artifacts produce different payload shapes under the same
        /// event name.
        /// </summary>
        public void PurchaseOfArtifacts(Artifact artifact, bool forGold, bool forContinue = false)
        {
            var parameters = GenerateBasicParameters();

            // Ad artifacts report the session time and a yes/no label under
            // adsArtifactsForContinueKey. The forGold flag is ignored in this branch.
            if (artifact.baseData.isForAds)
            {
                var anotherData = new Dictionary<string, object>();

                anotherData.Add(currentSessionTimeKey, ChronometerFeature.SessionTime);
                anotherData.Add(adsArtifactsForContinueKey, forContinue ? yesKey : noKey);

                parameters.Add(adsArtifactsKey, anotherData);
            }
            else
            {
                var anotherData = new Dictionary<string, object>();
                var commonData = new Dictionary<string, object>();

                commonData.Add(dayKey, TotalNumberOfDays);
                commonData.Add(currentSessionKey, SessionsCount);
                commonData.Add(totalLifeTimeInMinutesKey, TotalNumberOfMinutes);

                // The snapshot includes only the balance of the currency that was used to pay.
                if (forGold)
                {
                    commonData.Add(currentSoftCurrencyKey, AmountUtils.ToPrettyString(GameController.ShopingManager.State.SoftCurrency));
                }
                else
                {
                    commonData.Add(currentHardCurrencyKey, GameController.ShopingManager.State.HardCurrency.value.Value.ToString("0."));
                }

                // The key joins name and id, for example "Sonar | 12".
                anotherData.Add(String.Format("{0} | {1}", artifact.Name, artifact.Id), commonData);

                if (forGold)
                {
                    parameters.Add(forSoftCurrnecyKey, anotherData);
                }
                else
                {
                    parameters.Add(forHardCurrnecyKey, anotherData);
                }

                // Only crystal purchases add the artifact's hardCost to the profile counter.
                if (!forGold)
                {
                    userProfile.Apply(YandexAppMetricaAttribute.CustomCounter("Покупка артефактов за кристаллы").WithDelta(artifact.baseData.hardCost.value.Value));
                }
            }


            Metrica.ReportEvent(purchaseOfArtifactsKey, parameters);
        }
        #endregion Artifacts Events

        #region Tutorial Events

        /// <summary>
        /// Turns the step into its label and sends it under stepKey in the tutorial event.
        /// </summary>
        public void TutorialStepCompleted(TutorialStep step)
        {
            var data = GenerateBasicParameters();

            string eventName = string.Empty;

            switch (step)
            {
                case TutorialStep.FirstScene:
                    eventName = firstSceneKey;
                    break;
                case TutorialStep.FirstDive:
                    eventName = firstDiveKey;
                    break;
                case TutorialStep.FirstAfloat:
                    eventName = firstAfloatKey;
                    break;
                case TutorialStep.BathyscapheMove:
                    eventName = bathyscapheMoveKey;
                    break;
                case TutorialStep.ResourcesMessages:
                    eventName = resourcesMessagesKey;
                    break;
                case TutorialStep.ResourcesCollected:
                    eventName = resourcesCollectedKey;
                    break;
                case TutorialStep.SaleOfResource:
                    eventName = saleOfResourceKey;
                    break;
                case TutorialStep.LicenseOfDetail:
                    eventName = licenseOfDetailKey;
                    break;
                case TutorialStep.CraftOfDetail:
                    eventName = craftOfDetailKey;
                    break;
                case TutorialStep.InstalOfDetail:
                    eventName = instalOfDetailKey;
                    break;
                case TutorialStep.BasicTutorial:
                    eventName = basicTutorialKey;
                    break;
                case TutorialStep.NewBathyscapheGift:
                    eventName = newBathyscapheGiftKey;
                    break;
                case TutorialStep.NewBathyscapheLicense:
                    eventName = newBathyscapheLicenseKey;
                    break;
                case TutorialStep.NewBathyscapheCraft:
                    eventName = newBathyscapheCraftKey;
                    break;
                case TutorialStep.NewBathyscapheTutorial:
                    eventName = newBathyscapheTutorialKey;
                    break;
                default:
                    eventName = unknownKey;
                    break;
            }

            data.Add(stepKey, eventName);

            Metrica.ReportEvent(tutorialKey, data);
        }

        #endregion Tutorial Events

        /// <summary>
        /// Like PostInstall, sends only the player id under its own event name.
        /// </summary>
        public void DeviceJb()
        {
            var parameters = new Dictionary<string, object>();

            parameters[playerIdKey] = GameController.PlayerId;

            Metrica.ReportEvent(deviceJbKey, parameters);
        }

        /// <summary>
        /// Mirror of DeviceJb under the other event name.
        /// </summary>
        public void DeviceNotJb()
        {
            var parameters = new Dictionary<string, object>();

            parameters[playerIdKey] = GameController.PlayerId;

            Metrica.ReportEvent(deviceNotJbKey, parameters);
        }

        /// <summary>
        /// Reads the graphic scale of the "game" and "core" UI selectors. The "core" value is
        /// reported under clansKey.
        /// </summary>
        public void Scale()
        {
            var gameScale = UICache.Instance.TakeSelector(gameKey).GraphicScale.ToString();
            var clansScale = UICache.Instance.TakeSelector("core").GraphicScale.ToString();

            var parameters = new Dictionary<string, object>();

            // Empty strings are left out, so the event can be sent with no parameters at all.
            if (!String.IsNullOrEmpty(gameScale))
            {
                parameters[gameKey] = gameScale;
            }

            if (!String.IsNullOrEmpty(clansScale))
            {
                parameters[clansKey] = clansScale;
            }

            Metrica.ReportEvent(scaleKey, parameters);
        }


        #region BasicEvents
        #region IAnalyticsAdapter interface

        /// <summary>
        /// Adds player id, config version and optional props to the caller's own dictionary before
        /// reporting. That dictionary must not already contain those keys, because Dictionary.Add
        /// throws on a duplicate key.
        /// </summary>
        void IAnalyticsAdapter.PostEvent(string eventName, Dictionary<string, object> data, AdditionalProps additionalProps)
        {
            AddBasicParameters(data);
            AddProps(data, additionalProps);
            Metrica.ReportEvent(eventName, data);
        }

        /// <summary>
        /// Adds delta to the named counter in the shared profile. It is sent on the next
        /// ReportUserProfile.
        /// </summary>
        void IAnalyticsAdapter.AddUserProfileCounter(string attributeKey, double delta)
        {
            userProfile.Apply(YandexAppMetricaAttribute.CustomCounter(attributeKey).WithDelta(delta));
        }

        #endregion

        /// <summary>
        /// Writes the player's current attributes into the shared profile and submits it, together
        /// with any counters collected since the profile was created.
        /// </summary>
        public void ReportUserProfile()
        {
            // Returns without sending anything if any required manager or the clans feature is
            // unavailable.
            if (GameController == null || GameController.GamingManager == null || GameController.PropertiesManager == null
                || GameController.ShopingManager == null || ClansFeature == null)
            {
                return;
            }

            // The nickname comes through the IGameAdapter view of the controller; a null nickname
            // is stored as an empty string.
            IGameAdapter gameState = GameController;
            userProfile.Apply(YandexAppMetricaAttribute.Name().WithValue(gameState.Nickname ?? String.Empty));

            userProfile.Apply(YandexAppMetricaAttribute.CustomNumber("Миля").WithValue(GamingState.Journey.Kilometers));
            userProfile.Apply(YandexAppMetricaAttribute.CustomNumber("Уровень батискафа").WithValue(GamingState.BathyscapheModule.Bathyscaphe.Id));
            userProfile.Apply(YandexAppMetricaAttribute.CustomNumber("Уровень добычи").WithValue(GamingState.BathyscapheModule.Bathyscaphe.Harvester.Level));
            userProfile.Apply(YandexAppMetricaAttribute.CustomNumber("Уровень трюма").WithValue(GamingState.BathyscapheModule.Bathyscaphe.Hold.Level));
            userProfile.Apply(YandexAppMetricaAttribute.CustomNumber("Уровень мотора").WithValue(GamingState.BathyscapheModule.Bathyscaphe.Engine.Level));
            userProfile.Apply(YandexAppMetricaAttribute.CustomNumber("Уровень бустера").WithValue(GamingState.BathyscapheModule.Bathyscaphe.Booster.Level));

            IState clanState = ClansFeature.Core.State;

            // The clan attribute is set only when the status counts as in-clan and a clan object
            // exists. Otherwise the previously applied value stays in the profile.
            if (UserStatusUtils.InClan(clanState.UserStatus) && clanState.Clan != null)
            {
                userProfile.Apply(YandexAppMetricaAttribute.CustomString("Название клана").WithValue(String.Format(clansFormat, clanState.Clan.Title, clanState.Clan.Id)));

            }

            ISubscriptionModule subscriptionModule = GameController.ShopingManager.State.SubscriptionModule;

            // The subscription name is written only while a subscription is active.
            if (subscriptionModule.IsAnySubscriptionActive)
            {
                userProfile.Apply(YandexAppMetricaAttribute.CustomString("Подписка").WithValue(subscriptionModule.CurrentSubscription.Name));
            }

            // Both timestamps are converted by DateUtils.FromUnixTimestamp and formatted with
            // dateFormat.
            DateTime firstStartTime = DateUtils.FromUnixTimestamp(GamingState.FirstStartTime);
            DateTime sessionTime = DateUtils.FromUnixTimestamp(GamingState.SessionStartTime);
            userProfile.Apply(YandexAppMetricaAttribute.CustomString("Первый запуск").WithValue(firstStartTime.ToString(dateFormat)));
            userProfile.Apply(YandexAppMetricaAttribute.CustomString("Последний запуск").WithValue(sessionTime.ToString(dateFormat)));

            string audioStateString = string.Empty;

            // An audio state not listed here leaves the empty string, which is still sent as the
            // sound attribute.
            switch (GameController.PropertiesManager.CurrentAudioState)
            {
                case global::DrasaRa.Bathyscapher.Model.Properties.PropertiesManager.AudioState.AllEnabled:
                    audioStateString = "Музыка и звуки";
                    break;
                case global::DrasaRa.Bathyscapher.Model.Properties.PropertiesManager.AudioState.SoundOnly:
                    audioStateString = "Только звуки";
                    break;
                case global::DrasaRa.Bathyscapher.Model.Properties.PropertiesManager.AudioState.Mute:
                    audioStateString = "Без звука";
                    break;
            }

            userProfile.Apply(YandexAppMetricaAttribute.CustomString("Звук").WithValue(audioStateString));

            // The starting version is added only when the core-defaults feature has a non-empty
            // value.
            string StartVersion = CoreDefaultsFeature.StartVersion;

            if (!String.IsNullOrEmpty(StartVersion))
            {
                userProfile.Apply(YandexAppMetricaAttribute.CustomString("Стартовая версия игры").WithValue(StartVersion));
            }

            bool isNotificationEnabled = GameController.LocalNotificationManager.AreNotificationsEnabled();
            userProfile.Apply(YandexAppMetricaAttribute.NotificationsEnabled().WithValue(isNotificationEnabled));

            // Submits the accumulated profile through AppMetrica.Instance directly rather than the
            // cached Metrica property.
            AppMetrica.Instance.ReportUserProfile(userProfile);
        }

        #region Currency Events

        /// <summary>
        /// These methods only add counter deltas to the shared profile and send no event; the
        /// values travel with the next ReportUserProfile.
        /// </summary>
        public void SpendHardCurrency(CurrencyAmount amount)
        {
            userProfile.Apply(YandexAppMetricaAttribute.CustomCounter("Общее кол-во потраченных кристаллов").WithDelta(amount.value.Value));
        }

        public void UnlockDetailByHardCurrency(CurrencyAmount amount)
        {
            userProfile.Apply(YandexAppMetricaAttribute.CustomCounter("Кристаллы, потраченные на детали").WithDelta(amount.value.Value));
        }

        public void SpinLuckyWheelForHardCurrency(CurrencyAmount amount)
        {
            userProfile.Apply(YandexAppMetricaAttribute.CustomCounter("Прокрутка рулетки за кристаллы").WithDelta(amount.value.Value));
        }

        public void BuyLicenseResourceByHardCurrency(CurrencyAmount amount)
        {
            userProfile.Apply(YandexAppMetricaAttribute.CustomCounter("Кристаллы за лицензию минерала").WithDelta(amount.value.Value));
        }
        #endregion Currency Events

        #region Shop Purchases Events
        /// <summary>
        /// Counts one purchase and adds its TaxFreeEquivalent to the purchase total; subscription
        /// income is tracked separately below.
        /// </summary>
        public void PurchaseOfShopItemFromShop(ShopItem item)
        {
            userProfile.Apply(YandexAppMetricaAttribute.CustomCounter("Количество покупок (без подписок)").WithDelta(1));
            userProfile.Apply(YandexAppMetricaAttribute.CustomCounter("Сумма покупок (без подписок)").WithDelta(item.TaxFreeEquivalent));
        }

        public void PurchaseOfSubscription(ShopItem item)
        {
            userProfile.Apply(YandexAppMetricaAttribute.CustomCounter("Доход от подписки").WithDelta(item.TaxFreeEquivalent));
        }

        #endregion

        /// <summary>
        /// Chooses a counter name for each clan-related crystal spend. Any other place leaves
        /// attrKey null, so no counter changes.
        /// </summary>
        public void SpendHardCurrencyFromClans(PlaceOfSpendResources place, PDouble currency)
        {
            string attrKey = null;

            switch (place)
            {
                case PlaceOfSpendResources.CreateClan:
                    attrKey = "Кристаллы за создание клана";
                    break;

                case PlaceOfSpendResources.UpdateClan:
                    attrKey = "Кристаллы за редактирование клана";
                    break;

                case PlaceOfSpendResources.UpdatePlayer:
                    attrKey = "Смена профиля за кристаллы";
                    break;
            }
            if (!String.IsNullOrEmpty(attrKey))
            {
                userProfile.Apply(YandexAppMetricaAttribute.CustomCounter(attrKey).WithDelta(currency.Value));
            }
        }


        /// <summary>
        /// Adds the day count as a string and the session count when the adapter's flags ask for
        /// them. It throws if the caller's data already has those keys.
        /// </summary>
        void AddProps(Dictionary<string, object> data, AdditionalProps additionalProps)
        {
            if (additionalProps.day)
            {
                data.Add(dayKey, TotalNumberOfDays.ToString());
            }

            if (additionalProps.currentSession)
            {
                data.Add(currentSessionKey, SessionsCount);
            }
        }

        /// <summary>
        /// Fresh dictionary holding the player id and config version; most events start from it.
        /// </summary>
        Dictionary<string, object> GenerateBasicParameters()
        {
            var parameters = new Dictionary<string, object>();

            AddBasicParameters(parameters);

            return parameters;
        }

        /// <summary>
        /// Uses Add, so the dictionary passed in must not already contain these keys.
        /// </summary>
        private void AddBasicParameters(Dictionary<string, object> parameters)
        {
            parameters.Add(playerIdKey, GameController.PlayerId);
            parameters.Add(configVersionKey, GameController.Configuration.version);
        }

        /// <summary>
        /// Looks the effect up by id in the configuration's effect collection and returns its name.
        /// </summary>
        private string GetEffectName(int id)
        {
            return GameController.Configuration.collections.effects.GetById(id).name;
        }

        /// <summary>
        /// Snapshot shared by the unlock, craft and recipe events: both currency balances, day,
        /// session, life minutes and distance.
        /// </summary>
        Dictionary<string, object> GetBasicStoreParameters()
        {
            var data = new Dictionary<string, object>();

            data.Add(currentSoftCurrencyKey, AmountUtils.ToPrettyString(GameController.ShopingManager.State.SoftCurrency));
            data.Add(currentHardCurrencyKey, GameController.ShopingManager.State.HardCurrency.value.Value.ToString("0."));
            data.Add(dayKey, TotalNumberOfDays);
            data.Add(currentSessionKey, SessionsCount);
            data.Add(totalLifeTimeInMinutesKey, TotalNumberOfMinutes);
            data.Add(mileKey, GamingState.Journey.Kilometers);

            return data;
        }

        /// <summary>
        /// Reports gold purchases and crafts of a recipe; it returns at once for crystal purchases.
        /// isCraft selects both the inner key (resources or gold) and the event name (recipeCrafted
        /// or recipeBought).
        /// </summary>
        void StoreReport(int id, string type, bool isCraft, bool forHardCurency)
        {
            if (forHardCurency)
            {
                return;
            }

            var parametres = GenerateBasicParameters();
            var idData = new Dictionary<string, object>();
            var resourceData = new Dictionary<string, object>();
            var storeParameters = GetBasicStoreParameters();

            if (isCraft)
            {
                resourceData.Add(resourcesKey, storeParameters);
            }
            else
            {
                resourceData.Add(softCurrencyKey, storeParameters);
            }

            idData.Add(id.ToString(), resourceData);
            parametres.Add(type, idData);

            if (isCraft)
            {
                Metrica.ReportEvent(recipeCrafted, parametres);
            }
            else
            {
                Metrica.ReportEvent(recipeBought, parametres);
            }
        }
        #endregion BasicEvents

        /// <summary>
        /// Maps booster, engine, harvester and hold to their labels. Any other detail type gives
        /// null.
        /// </summary>
        string GetDetailTypeKey(Detail detail)
        {
            string detailTypeKey = null;

            if (detail.Type == DetailType.Booster)
            {
                detailTypeKey = boosterKey;
            }
            else if (detail.Type == DetailType.Engine)
            {
                detailTypeKey = engineKey;
            }
            else if (detail.Type == DetailType.Harvester)
            {
                detailTypeKey = harvesterKey;
            }
            else if (detail.Type == DetailType.Hold)
            {
                detailTypeKey = holdKey;
            }

            return detailTypeKey;
        }
    }
}
