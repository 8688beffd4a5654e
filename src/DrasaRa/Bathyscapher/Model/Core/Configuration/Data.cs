/*
 * Reads the game's scalar settings and per-subsystem parameter objects from the JSON data object,
 * all within one constructor. Plain numbers, strings and flags are read first, then each
 * subsystem's Base settings object is built from its own key, then integer arrays are copied
 * element by element, and finally the screen-opening and ocean resource parameters. Every field is
 * readonly; four private ones are reached only through the properties at the end.
 */
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Bubbles;
using DrasaRa.Bathyscapher.Model.Gaming.Boxes;
using DrasaRa.Bathyscapher.Model.Gaming.Chests;
using DrasaRa.Bathyscapher.Model.Gaming.LocationFlags;
using DrasaRa.Bathyscapher.Model.Gaming.LuckyWheel;
using DrasaRa.Bathyscapher.Model.Gaming.Paywall;
using DrasaRa.Bathyscapher.Model.Gaming.Quests;
using DrasaRa.Bathyscapher.Model.Gaming.Resources;
using DrasaRa.Bathyscapher.Model.Gaming.Rockfall;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Model.Gaming.Storm;
using DrasaRa.Bathyscapher.Model.LuckyWheel;
using DrasaRa.Bathyscapher.Model.Repeller;
using DrasaRa.Bathyscapher.Model.Rockets;
using DrasaRa.Bathyscapher.Model.Shoping;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.ViewModel.UI;
using JetBrains.Annotations;
using SimpleJSON;
using TorroLor.Utils.Collections;

namespace DrasaRa.Bathyscapher.Model.Core.Configuration
{
    public class Data
    {
        public readonly BathyscapheModule.Base bathyscapheModule;
        public readonly BasicResourceFeeder.Base resourceFeeder;
        public readonly BasicResourceFeeder.Base bigResourceFeeder;
        public readonly LuckyWheelManager.Base luckyWheelManager;
        public readonly PaywallManager.Base paywall;
        public readonly RepellerProcessor.Base repeller;
        public readonly RockfallModule.Base rockfallStandart;
        public readonly RockfallModule.Base rockfallHard;
        public readonly RockfallPlayer.Base rockfallPlayer;
        public readonly DailyBonusData dailyBonusData;
        public readonly ShopingManager.Base shopingManager;
        public readonly SubscriptionModule.Base subscriptionModule;
        public readonly LocationFlagsProcessor.Base locationFlagsProcessor;
        public readonly int initialLocation;
        public readonly long timeTransit;
        public readonly CurrencyAmount initialSoftCurrency;
        public readonly CurrencyAmount initialHardCurrency;
        public readonly long initialChestKeyCount;
        public readonly long initialRepairKitsCount;
        public readonly float alertOfferSessionTime;
        public readonly CurrencyAmount resourcePurchaseStep;
        /// <summary>
        /// Two separate settings, read from ads_artifacts_open_km as a whole number and from
        /// ads_artifacts_open_m as a float.
        /// </summary>
        public readonly long adsArtifactOpenKm;
        public readonly float adsArtifactOpenMeters;
        public readonly float disadvantageSoftPlusHard;
        public readonly ChestsCommon chestsCommon;
        public readonly Gaming.Boxes.BoxProcessor.Base box;
        public readonly Gaming.Bubbles.BubbleProcessor.Base bubble;
        public readonly Gaming.OceanRewardProcessor.Base oceanReward;
        public readonly RocketsProcessor.Base rocketsProcessor;
        public readonly StormProcessor.Base storm;
        public readonly OpeningOfScreensData openingOfScreens;
        public readonly string vkGroupLink;
        public readonly string vkGroupAppLink;
        public readonly string fbGroupLink;
        public readonly string fbGroupAppLink;
        public readonly TutorialManager.Base tutorial;
        public readonly QuestManager.Base questManager;
        public readonly NotificationPointsParameters notificationPoints;
        /// <summary>
        /// Public array field, so callers get the stored array itself, unlike the private arrays
        /// exposed through Copy() below.
        /// </summary>
        public readonly int[] odometerCommaKilometers;
        readonly int[] initialResourceLicenses;
        readonly long iOSPushNotificationsKm;
        readonly int[] futureEventsLackDays;
        readonly long futureEventsInterval;
        public readonly long chackClansInterval;
        public readonly bool timeCheckEnabled;
        public readonly OceanResourceParameters oceanResourceParameters;
        public readonly OceanBigResourceParameters oceanBigResourceParameters;


        /// <summary>
        /// Field order in the class differs from the read order here; no read depends on another,
        /// since each takes only its own key from node.
        /// </summary>
        public Data(JSONNode node)
        {
            initialLocation = node["initial_location"].AsInt;
            timeTransit = node["time_transit"].AsLong;
            // AsFloat results are assigned straight to CurrencyAmount fields, which compiles only
            // through an implicit conversion from float; the same holds for initialHardCurrency
            // and resourcePurchaseStep.
            initialSoftCurrency = node["initial_soft_currency"].AsFloat;
            initialHardCurrency = node["initial_hard_currency"].AsFloat;
            initialChestKeyCount = node["initial_chest_keys_count"].AsLong;
            initialRepairKitsCount = node["initial_repair_kits_count"].AsLong;
            alertOfferSessionTime = node["alert_offer_session_time"].AsFloat;
            resourcePurchaseStep = node["resource_purchase_step"].AsFloat;
            adsArtifactOpenKm = node["ads_artifacts_open_km"].AsLong;
            adsArtifactOpenMeters = node["ads_artifacts_open_m"].AsFloat;
            disadvantageSoftPlusHard = node["disadvantage_soft_plus_hard"].AsFloat;
            vkGroupLink = node["vk_group_link"].Value;
            fbGroupLink = node["fb_group_link"].Value;
            // The two app links come from the keys ending in _android, while the plain group links
            // use keys without that suffix.
            vkGroupAppLink = node["vk_group_app_link_android"].Value;
            fbGroupAppLink = node["fb_group_app_link_android"].Value;

            // Each subsystem settings object gets only its own sub-node; resource_feeder and
            // big_resource_feeder, like rockfall_standart and rockfall_hard, build two instances
            // of the same type from different keys.
            bathyscapheModule = new BathyscapheModule.Base(node["bathyscaphe_base"]);
            resourceFeeder = new BasicResourceFeeder.Base(node["resource_feeder"]);
            bigResourceFeeder = new BasicResourceFeeder.Base(node["big_resource_feeder"]);
            paywall = new PaywallManager.Base(node["paywall"]);
            repeller = new RepellerProcessor.Base(node["repeller"]);
            rockfallStandart = new RockfallModule.Base(node["rockfall_standart"]);
            rockfallHard = new RockfallModule.Base(node["rockfall_hard"]);
            rockfallPlayer = new RockfallPlayer.Base(node["rockfall_player"]);
            luckyWheelManager = new LuckyWheelManager.Base(node["lucky_wheel"]);
            subscriptionModule = new SubscriptionModule.Base(node["subscription_settings"]);
            // Reads the chest key, which is separate from the chests object that Collections
            // reads.
            chestsCommon = new ChestsCommon(node["chest"]);
            box = new BoxProcessor.Base(node["box"]);
            bubble = new BubbleProcessor.Base(node["bubble"]);
            oceanReward = new Gaming.OceanRewardProcessor.Base(node["ocean_reward"]);
            rocketsProcessor = new RocketsProcessor.Base(node["rockets"]);
            storm = new StormProcessor.Base(node["storm"]);
            dailyBonusData = new DailyBonusData(node["daily_bonus"]);
            shopingManager = new ShopingManager.Base(node["shop_settings"]);
            tutorial = new TutorialManager.Base(node["tutorial"]);
            questManager = new QuestManager.Base(node["quest_manager"]);
            locationFlagsProcessor = new LocationFlagsProcessor.Base(node["location_flags_processor"]);
            notificationPoints = new NotificationPointsParameters(node["notification_points"]);

            // Each JSON array is copied into an int array of the same length, so an array [3, 7]
            // gives {3, 7} and an empty array gives a zero-length array.
            var licenses = node["initial_resource_licenses"].AsArray;
            initialResourceLicenses = new int[licenses.Count];
            for (var i = 0; i < initialResourceLicenses.Length; ++i)
            {
                initialResourceLicenses[i] = licenses[i].AsInt;
            }
            
            // Same copy loop for the odometer kilometre marks; this array stays reachable through
            // its public field.
            var kilometers = node["odometer_comma_kilometers"].AsArray;
            odometerCommaKilometers = new int[kilometers.Count];
            for (var i = 0; i < odometerCommaKilometers.Length; ++i)
            {
                odometerCommaKilometers[i] = kilometers[i].AsInt;
            }

            iOSPushNotificationsKm = node["ios_push_notifications_km"].AsLong;

            // Stored as futureEventsLackDays but exposed as LocalNotificationLackDays.
            var lacks = node["future_events_lack_days"].AsArray;
            futureEventsLackDays = new int[lacks.Count];
            for (var i = 0; i < futureEventsLackDays.Length; ++i)
            {
                futureEventsLackDays[i] = lacks[i].AsInt;
            }

            futureEventsInterval = node["future_events_interval"].AsLong;
            chackClansInterval = node["chack_clans_interval"].AsLong;

            timeCheckEnabled = node["time_check_enabled"].AsBool;

            openingOfScreens = new OpeningOfScreensData(node["opening_of_screens"]);
            // Both ocean parameter objects are built from the same ocean_resource node, so they
            // share one input.
            oceanResourceParameters = new OceanResourceParameters(node["ocean_resource"]);
            oceanBigResourceParameters = new OceanBigResourceParameters(node["ocean_resource"]);
        }

        /// <summary>
        /// Hands out the result of Copy() rather than the private array; LocalNotificationLackDays
        /// does the same.
        /// </summary>
        public int[] InitialResourceLicenses => initialResourceLicenses.Copy();

        /// <summary>
        /// Read-only accessor for the value read from ios_push_notifications_km.
        /// </summary>
        public long IOSPushNotificationsKm => iOSPushNotificationsKm;

        public int[] LocalNotificationLackDays => futureEventsLackDays.Copy();

        public long FutureEventsInterval => futureEventsInterval;
    }
}
