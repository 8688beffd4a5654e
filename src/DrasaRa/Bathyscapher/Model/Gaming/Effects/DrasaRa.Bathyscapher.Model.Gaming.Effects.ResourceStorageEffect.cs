/*
 * Defines resource storage effects. One scales the sell multiplier of a single resource whose id
 * is part of the effect name; the other adds to the storage's reward coefficient.
 */
using System;

using DrasaRa.Bathyscapher.Model.Gaming.Storaging;

using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.Gaming.Effects {
    public abstract class ResourceStorageEffect : Effect<ResourceStorage> {
        public ResourceStorageEffect(Effect.Base baseData, float power, float time, NotificationSpace space, int idArtifact) : base(
            baseData, power, time, space, idArtifact) { }
    }

    public sealed class ResourceMultiplySellPrice : ResourceStorageEffect {
        public const string suffix = "_SELL_PRICE";

        public readonly int resourceId;

        public ResourceMultiplySellPrice(Effect.Base baseData, float power, float time, NotificationSpace space, int idArtifact) : base(
            baseData, power, time, space, idArtifact) {
            // Example: EFFECT_RES_STORAGE_12_SELL_PRICE loses its suffix, the text after the last
            // underscore is 12, and resourceId becomes 12. A part that is not a number makes
            // int.Parse throw a FormatException.
            string effName = baseData.name.Replace(suffix, string.Empty);
            int lastIndex = effName.LastIndexOf('_') + 1;
            effName = effName.Substring(lastIndex);

            resourceId = int.Parse(effName);
        }

        protected override void ApplyTo(ResourceStorage recipient) {
            float rate = recipient.GetRecalcSellMultiplierForResource(resourceId);
            // Multiplying the current value lets effects on the same resource stack: powers 1.5
            // and 2 on a rate of 1 give 3.
            recipient.SetRecalcSellMultiplierForResource(resourceId, rate * power);
        }
    }

    public sealed class ResourceGoldForTapEffect : ResourceStorageEffect {
        public const string suffix = "_GOLD_FOR_TAP";

        public ResourceGoldForTapEffect(Effect.Base baseData, float power, float time, NotificationSpace space, int idArtifact) : base(
            baseData, power, time, space, idArtifact) { }

        protected override void ApplyTo(ResourceStorage recipient) {
            // Powers add rather than multiply: 0.5 and 0.25 together raise the coefficient by
            // 0.75.
            recipient.RewardCoefficientRecalc += this.power;
        }
    }
}
