/*
 * Defines the effects that act on a Bathyscaphe. Each ApplyTo changes one recalculating value or
 * flag on the recipient: speed and extraction values are multiplied by power, the mineral storm
 * accelerate values are divided by it, and the magnet effect sets only its flag. Effects applied
 * one after another in a recalculation compound, because each works on the value left by the
 * previous one.
 */
using DrasaRa.Bathyscapher.Model.Gaming.Chests;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming.Artifacts;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;

namespace DrasaRa.Bathyscapher.Model.Gaming.Effects
{
	public abstract class BathyscapheEffect : Effect<Bathyscaphe>
	{
		public BathyscapheEffect(Base baseData, float power, float time, NotificationSpace space, int idArtifact) : base (baseData, power, time, space, idArtifact)
		{
		}
	}

	public sealed class BathyscapheSpeedEffect : BathyscapheEffect
	{
		public BathyscapheSpeedEffect(Base baseData, float power, float time, NotificationSpace space, int idArtifact) : base (baseData, power, time, space, idArtifact)
		{
		}

		protected override void ApplyTo(Bathyscaphe recipient)
		{
			// Example: powers 1.5 and 2 applied in turn give three times the starting power, and
			// SpeedEnabledRecalc is set.
			recipient.PowerParam.RecalculatingPower *= power;
			recipient.SpeedEnabledRecalc = true;
		}
	}

	public sealed class BathyscapheExtractionEffect : BathyscapheEffect
	{
		public BathyscapheExtractionEffect(Base baseData, float power, float time, NotificationSpace space, int idArtifact) : base (baseData, power, time, space, idArtifact)
		{
		}

		protected override void ApplyTo(Bathyscaphe recipient)
		{
			recipient.ExtractionSpeedParam.RecalculatingValue *= power;
			recipient.ExtractionEnabledRecalc = true;
		}
	}

	public sealed class BathyscapheMagnetEffect : BathyscapheEffect
	{
		public const string suffix = "_MAGNET";

		public BathyscapheMagnetEffect(Base baseData, float power, float time, NotificationSpace space, int idArtifact) : base (baseData, power, time, space, idArtifact)
		{
		}

		protected override void ApplyTo(Bathyscaphe recipient)
		{
			// Power is not read here.
			recipient.MagnetEnabledRecalc = true;
		}
	}

	public sealed class BathyscapheMineralStormEffect : BathyscapheEffect
	{
		public const string suffix = "_MINERAL_STORM";

		public BathyscapheMineralStormEffect(Base baseData, float power, float time, NotificationSpace space, int idArtifact) : base (baseData, power, time, space, idArtifact)
		{
		}

		protected override void ApplyTo(Bathyscaphe recipient)
		{
			// Power 2 halves MineralAccelerateValueRecalc; a power below 1 increases it.
			recipient.MineralAccelerateValueRecalc /= power;
		}
	}

	public sealed class BathyscapheMineralStormBigEffect : BathyscapheEffect
	{
		public const string suffix = "_MINERAL_STORM_BIG";

		public BathyscapheMineralStormBigEffect(Base baseData, float power, float time, NotificationSpace space, int idArtifact) : base (baseData, power, time, space, idArtifact)
		{
		}

		protected override void ApplyTo(Bathyscaphe recipient)
		{
			// Same rule as the mineral storm effect, applied to the big-mineral value.
			recipient.BigMineralAccelerateValueRecalc /= power;
		}
	}
}
