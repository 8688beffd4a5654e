using System.Collections.Generic;
using System.Linq;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using DrasaRa.Common;

namespace DrasaRa.Bathyscapher.Model.Gaming.Storaging
{
	/// <summary>
	/// Small resources: one of the resources mined on the levels passed, picked by production
	/// speed, worth resourceTime seconds of its extraction (at least 1).
	/// </summary>
	public class ResourceFeeder : BasicResourceFeeder
	{
		private IDictionary<int, float> probabilities;

		public ResourceFeeder(Base baseData, IGamingState gamingState, MetaLevel metaLevel, BathyscapheModule module, ResourceFactory factory)
			: base(baseData, gamingState, metaLevel, module, factory)
		{
			Update();
		}

		protected override float AccelerateValue { get { return module.Bathyscaphe.MineralAccelerateValue; } }

		/// <summary>
		/// Rereads the providers after the level changed.
		/// </summary>
		public void Update()
		{
			probabilities = metaLevel.ResourceProviders.ToDictionary(p => p.ResourceId, p => (float)p.ProductionSpeed);
		}

		public override ResourcePack GenerateResourcePack()
		{
			var provider = metaLevel.GetProviderByResourceId(RandomUtils.GetRandomKeyFromPorbabilityMap(probabilities));
			if (provider == null)
			{
				return null;
			}

			// A storm scales extraction time here as it does for the journey.
			var time = baseData.resourceTime;
			var storm = gamingState.Journey.StormProcessor;
			if (storm.StormIsActive)
			{
				time *= storm.BaseData.extractionSpeedFactor;
			}

			ResourceAmount amount = (provider.ProductionSpeed * time * module.Bathyscaphe.ExtractionSpeedParam.Value).Ceil();
			return new ResourcePack(provider.ResourceId, amount < 1 ? ResourceAmount.one : amount, factory);
		}
	}
}
