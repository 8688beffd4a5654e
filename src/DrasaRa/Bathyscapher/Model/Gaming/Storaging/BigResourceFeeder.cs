using DrasaRa.Bathyscapher.Model.Gaming.Traveling;

namespace DrasaRa.Bathyscapher.Model.Gaming.Storaging
{
	/// <summary>
	/// Big resources: a pack of a licensed resource chosen like a reward, from the configured
	/// probabilities and resource time.
	/// </summary>
	public class BigResourceFeeder : BasicResourceFeeder
	{
		private readonly ResourceProcessor processor;

		public BigResourceFeeder(Base baseData, IGamingState gamingState, MetaLevel metaLevel, BathyscapheModule module, ResourceFactory factory)
			: base(baseData, gamingState, metaLevel, module, factory)
		{
			processor = new ResourceProcessor(metaLevel, factory);
		}

		protected override float AccelerateValue { get { return module.Bathyscaphe.BigMineralAccelerateValue; } }

		public override ResourcePack GenerateResourcePack()
		{
			return ResourceUtils.CalculateResourcePack(baseData.resourceTime, baseData.resourceProbabilities, module.Bathyscaphe, processor, module.ResourceStorage, factory);
		}
	}
}
