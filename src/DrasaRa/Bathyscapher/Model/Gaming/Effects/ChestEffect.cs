/*
 * Defines effects whose recipient is a ChestsProcessor; the gold effect adds its power to the
 * processor's recalculatingGoldAddValue.
 */
using DrasaRa.Bathyscapher.Model.Gaming.Artifacts;
using DrasaRa.Bathyscapher.Model.Gaming.Chests;
using DrasaRa.Bathyscapher.Model.Gaming.Details;

namespace DrasaRa.Bathyscapher.Model.Gaming.Effects
{
	public abstract class ChestEffect : Effect<ChestsProcessor>
	{
		public ChestEffect(Base baseData, float power, float time, NotificationSpace space, int idArtifact) : base (baseData, power, time, space, idArtifact)
		{
		}
	}

	public sealed class ChestGoldAddEffect : ChestEffect
	{
		public ChestGoldAddEffect(Effect.Base baseData, float power, float time, NotificationSpace space, int idArtifact) : base (baseData, power, time, space, idArtifact)
		{
		}

		protected override void ApplyTo(ChestsProcessor recipient)
		{
			// Adds rather than replaces, so effects sum: 0.1 and 0.2 give 0.3 once ApplyParameters
			// publishes the total.
			recipient.recalculatingGoldAddValue += power;
		}
	}
}
