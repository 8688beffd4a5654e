/*
 * Builds each catalogue collection of the game configuration from the JSON collections object, one
 * container or list per key, all inside the constructor. All fields are readonly, so the set is
 * fixed once built. Most containers take their node directly, and some JSON keys differ from the
 * field names, such as resource_licenses for licenses, subscriptions for shopSubscription and
 * lucky_bonus for luckyBonuses.
 */
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Achievements;
using DrasaRa.Bathyscapher.Model.Gaming.Artifacts;
using DrasaRa.Bathyscapher.Model.Gaming.BathyscapheOffer;
using DrasaRa.Bathyscapher.Model.Gaming.Boosting;
using DrasaRa.Bathyscapher.Model.Gaming.Chests;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;
using DrasaRa.Bathyscapher.Model.Gaming.LocationFlags;
using DrasaRa.Bathyscapher.Model.Gaming.LuckyBonus;
using DrasaRa.Bathyscapher.Model.Gaming.LuckyWheel;
using DrasaRa.Bathyscapher.Model.Gaming.Paywall;
using DrasaRa.Bathyscapher.Model.Gaming.Quests;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using DrasaRa.Bathyscapher.ViewModel.Game.Bathyscaphe;
using DrasaRa.Bathyscapher.ViewModel.Game.Oceans;
using JetBrains.Annotations;
using SimpleJSON;
using System.Collections.Generic;
using TorroLor.Utils.Collections;

namespace DrasaRa.Bathyscapher.Model.Core.Configuration
{
    public class Collections
    {
        public readonly OceanContainer oceans;
        public readonly LevelsDataContainer levels;
        public readonly ResourcesDataContainer resources;
        public readonly LicenseDataContainer licenses;
        public readonly DetailsDataContainer details;
        public readonly AcceleratorDataContainer accelerators;
        public readonly EffectsDataContainer effects;
        public readonly BathyscaphesDataContainer bathyscaphes;
        public readonly BathyscaphesViewModelContainer bathyscapheViews;
        public readonly IList<Keyhole.Base> keyholes;
        public readonly ChestsDataContainer oceanChests;
        public readonly Chest.Base dailyChest;
        public readonly ChestsDataContainer battleChests;
        public readonly ChestsDataContainer battleTopChests;
        public readonly AchievementsDataContainer achievements;
        public readonly IList<TeleportData> teleports;
        public readonly ArtifactsDataContainer artifacts;
        public readonly ShopItemsDataContainer shopItems;
        public readonly ShopSaleDataContainer shopSales;
        public readonly ShopSubscriptionDataContainer shopSubscription;
        public readonly LuckyWheelOutcomesContainer luckyWheelOutcomes;
        public readonly LuckyBonusesDataContainer luckyBonuses;
        public readonly BathyscapheOfferDataContainer bathyscapheOffers;
        public readonly LocationFlagsDataContainer locationFlags;
        public readonly LocationsDataContainer locations;
        public readonly QuestsContainer quests;
        public readonly PaywallsDataContainer paywalls;

        /// <summary>
        /// node must be the collections object; it is indexed directly with no null check.
        /// </summary>
        public Collections([NotNull] JSONNode node)
        {
            oceans = new OceanContainer(node["oceans"]);
            levels = new LevelsDataContainer(node["levels"]);
            resources = new ResourcesDataContainer(node["resources"]);
            licenses = new LicenseDataContainer(node["resource_licenses"]);
            details = new DetailsDataContainer(node["details"]);
            accelerators = new AcceleratorDataContainer(node["accelerators"]);
            effects = new EffectsDataContainer(node["effects"]);

            // The same bathyscaphes node feeds both the data container and the view-model
            // container, so both read identical input.
            var bathyscapheNode = node["bathyscaphes"];
            bathyscaphes = new BathyscaphesDataContainer(bathyscapheNode);
            bathyscapheViews = new BathyscaphesViewModelContainer(bathyscapheNode);

            // Keyholes are not keyed by id: each array element becomes a Keyhole.Base in a list,
            // which is passed through ToImmutable before being stored behind IList.
            keyholes = node["keyholes"].ToList(n => new Keyhole.Base(n)).ToImmutable();

            // Chests come from one nested chests object: three ChestsDataContainer instances read
            // its ocean_chests, battle_chests and battle_top_chests arrays, while daily_chest is a
            // single Chest.Base rather than a container.
            var chestNode = node["chests"];
            oceanChests = new ChestsDataContainer(chestNode["ocean_chests"]);
            battleChests = new ChestsDataContainer(chestNode["battle_chests"]);
            battleTopChests = new ChestsDataContainer(chestNode["battle_top_chests"]);
            dailyChest = new Chest.Base(chestNode["daily_chest"]);
            shopItems = new ShopItemsDataContainer(node["shop_items"]);
            shopSales = new ShopSaleDataContainer(node["shop_sales"]);
            shopSubscription = new ShopSubscriptionDataContainer(node["subscriptions"]);
            achievements = new AchievementsDataContainer(node["achievements"]);

            // Teleports follow the same list pattern as keyholes, one TeleportData per array
            // element.
            teleports = node["teleports"].ToList(n => new TeleportData(n)).ToImmutable();

            artifacts = new ArtifactsDataContainer(node["artifacts"]);
            luckyWheelOutcomes = new LuckyWheelOutcomesContainer(node["lucky_wheel_outcomes"]);
            luckyBonuses = new LuckyBonusesDataContainer(node["lucky_bonus"]);
            bathyscapheOffers = new BathyscapheOfferDataContainer(node["bathyscaphe_offer"]);
            locationFlags = new LocationFlagsDataContainer(node["location_flags"]);
            locations = new LocationsDataContainer(node["locations"]);
            quests = new QuestsContainer(node["quests"]);
            // No container here receives another container, only its own JSON node, so the order
            // of these assignments passes no data between them.
            paywalls = new PaywallsDataContainer(node["paywalls"]);
        }
    }
}
