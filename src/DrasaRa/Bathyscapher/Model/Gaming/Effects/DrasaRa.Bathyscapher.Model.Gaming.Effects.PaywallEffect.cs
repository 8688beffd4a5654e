/*
 * Defines paywall effects, which are applied to a PaywallManager; the repair time effect sets the
 * manager's override work time.
 */
using DrasaRa.Bathyscapher.Model.Gaming.Chests;
using DrasaRa.Bathyscapher.Model.Gaming.Paywall;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;

using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.Gaming.Effects {
    public abstract class PaywallEffect : Effect<PaywallManager> {
        public PaywallEffect(Effect.Base baseData, float power, float time, NotificationSpace space, int idArtifact) : base(
            baseData, power, time, space, idArtifact) { }
    }

    public sealed class PaywallRepairTimeEffect : PaywallEffect {
        public PaywallRepairTimeEffect(Effect.Base baseData, float power, float time, NotificationSpace space, int idArtifact) : base(
            baseData, power, time, space, idArtifact) { }

        protected override void ApplyTo(PaywallManager recipient) {
            float time = recipient.recalculatingOverrideWorkTime;

            // A negative override counts as unset and takes this effect's power; otherwise the
            // smaller value wins, so several effects leave the shortest time. Example: an override
            // of 30 and a power of 20 give 20.
            if (time < 0f) {
                recipient.recalculatingOverrideWorkTime = this.power;
            } else {
                recipient.recalculatingOverrideWorkTime = Mathf.Min(time, this.power);
            }
        }
    }
}
