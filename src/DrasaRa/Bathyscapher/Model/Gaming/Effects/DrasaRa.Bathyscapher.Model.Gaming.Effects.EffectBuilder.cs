/*
 * Turns an Effect.Base record into a concrete effect object by matching its name. A
 * case-insensitive prefix picks the effect family (bathyscaphe, chest, paywall or resource
 * storage), and a case-insensitive suffix picks the class within that family. Both public Build
 * overloads end in the one that takes an explicit time; the condition overload first converts an
 * EffectCondition into that time. An unknown prefix is logged and gives null, while a known prefix
 * with an unknown suffix gives null without a log, so callers must handle a null result.
 */
using System;

using DrasaRa.Bathyscapher.Model.Gaming.Chests;
using DrasaRa.Bathyscapher.Model.Gaming.Paywall;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;

using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.Gaming.Effects {
    /// <summary>
    /// Static class that can create effects using <see cref="Effect.Base"/>.
    /// </summary>
    public static class EffectBuilder {
        private const string bathyscapheEffectPrefix = "EFFECT_BATHYSCAPHE";
        private const string bathyscapheSpeedSuffix = "_SPEED";
        private const string bathyscapheExtractionSuffix = "_EXTRACTION";

        private const string resourceStoragePrefix = "EFFECT_RES_STORAGE";

        private const string chestEffectPrefix = "EFFECT_CHEST";
        private const string chestGoldAddSuffix = "_GOLD_ADD";

        private const string paywallEffectPrefix = "EFFECT_PAYWALL";
        private const string paywallRepairSuffix = "_REPAIR_TIME";

        /// <summary>
        /// Derives a time from an existing condition and builds from it; a null condition gives
        /// null. A constant condition maps to time 0, and a timed one maps to its remaining time.
        /// </summary>
        public static Effect Build(Effect.Base baseData, float power, NotificationSpace space, EffectCondition condition, int idArtifact) {
            if (condition == null) {
                return null;
            }

            float time = 0f;
            if (!condition.isConstant) {
                time = condition.TimeLeft;
                // Example: a timed condition whose TimeLeft fell to 0.0005 is raised to 0.002.
                // That is just above the 0.001 threshold at which the EffectCondition(float)
                // constructor treats a work time as constant, so a nearly finished timed effect is
                // not passed on as the 0 that the constant branch uses.
                if (time < 0.001f) { // if constant time had become zero
                    time = 0.002f;
                }
            }

            return Build(baseData, power, time, space, idArtifact);
        }

        public static Effect Build(Effect.Base baseData, float power, float time, NotificationSpace space, int idArtifact) {
            // Null data or an empty name gives null before any name test runs, since every family
            // test reads baseData.name.
            if (baseData == null || string.IsNullOrEmpty(baseData.name)) {
                return null;
            }

            // The family tests run in this fixed order and the first prefix match wins. A family
            // builder that finds no matching suffix returns null itself, and later families are
            // not tried.
            if (IsBathyscapheEffect(baseData)) {
                return BuildBathyscapheEffect(baseData, power, time, space, idArtifact);
            }
            if (IsChestEffect(baseData)) {
                return BuildChestEffect(baseData, power, time, space, idArtifact);
            }
            if (IsPaywallEffect(baseData)) {
                return BuildPaywallEffect(baseData, power, time, space, idArtifact);
            }
            if (IsResourceStorageEffect(baseData)) {
                return BuildResourceStorageEffect(baseData, power, time, space, idArtifact);
            }

            Debug.LogFormat("Can't create Effect with '{0}' name", baseData.name);
            return null;
        }

        private static BathyscapheEffect BuildBathyscapheEffect(Effect.Base baseData, float power, float time, NotificationSpace space, int idArtifact) {
            if (baseData.name.EndsWith(bathyscapheSpeedSuffix, StringComparison.OrdinalIgnoreCase)) {
                return new BathyscapheSpeedEffect(baseData, power, time, space, idArtifact);
            } else if (baseData.name.EndsWith(bathyscapheExtractionSuffix, StringComparison.OrdinalIgnoreCase)) {
                return new BathyscapheExtractionEffect(baseData, power, time, space, idArtifact);
            } else if (baseData.name.EndsWith("_MAGNET", StringComparison.OrdinalIgnoreCase)) {
                return new BathyscapheMagnetEffect(baseData, power, time, space, idArtifact);
            } else if (baseData.name.EndsWith("_MINERAL_STORM", StringComparison.OrdinalIgnoreCase)) {
                // A name ending in _MINERAL_STORM_BIG does not end in _MINERAL_STORM, so
                // EFFECT_BATHYSCAPHE_MINERAL_STORM_BIG fails this test and reaches the next
                // branch.
                return new BathyscapheMineralStormEffect(baseData, power, time, space, idArtifact);
            } else if (baseData.name.EndsWith("_MINERAL_STORM_BIG", StringComparison.OrdinalIgnoreCase)) {
                return new BathyscapheMineralStormBigEffect(baseData, power, time, space, idArtifact);
            } else {
                return null;
            }
        }

        private static bool IsBathyscapheEffect(Effect.Base baseData) {
            return baseData.name.StartsWith(bathyscapheEffectPrefix, StringComparison.OrdinalIgnoreCase);
        }

        private static ResourceStorageEffect BuildResourceStorageEffect(Effect.Base baseData, float power, float time, NotificationSpace space, int idArtifact) {
            // A name such as EFFECT_RES_STORAGE_12_SELL_PRICE lands here; the
            // ResourceMultiplySellPrice constructor then reads the resource id out of that name.
            if (baseData.name.EndsWith("_SELL_PRICE", StringComparison.OrdinalIgnoreCase)) {
                return new ResourceMultiplySellPrice(baseData, power, time, space, idArtifact);
            } else if (baseData.name.EndsWith("_GOLD_FOR_TAP", StringComparison.OrdinalIgnoreCase)) {
                return new ResourceGoldForTapEffect(baseData, power, time, space, idArtifact);
            } else {
                return null;
            }
        }

        private static bool IsResourceStorageEffect(Effect.Base baseData) {
            return baseData.name.StartsWith(resourceStoragePrefix, StringComparison.OrdinalIgnoreCase);
        }

        private static ChestEffect BuildChestEffect(Effect.Base baseData, float power, float time, NotificationSpace space, int idArtifact) {
            if (baseData.name.EndsWith(chestGoldAddSuffix, StringComparison.OrdinalIgnoreCase)) {
                return new ChestGoldAddEffect(baseData, power, time, space, idArtifact);
            } else {
                return null;
            }
        }

        private static bool IsChestEffect(Effect.Base baseData) {
            return baseData.name.StartsWith(chestEffectPrefix, StringComparison.OrdinalIgnoreCase);
        }

        private static PaywallEffect BuildPaywallEffect(Effect.Base baseData, float power, float time, NotificationSpace space, int idArtifact) {
            if (baseData.name.EndsWith(paywallRepairSuffix, StringComparison.OrdinalIgnoreCase)) {
                return new PaywallRepairTimeEffect(baseData, power, time, space, idArtifact);
            } else {
                return null;
            }
        }

        private static bool IsPaywallEffect(Effect.Base baseData) {
            return baseData.name.StartsWith(paywallEffectPrefix, StringComparison.OrdinalIgnoreCase);
        }
    }
}
