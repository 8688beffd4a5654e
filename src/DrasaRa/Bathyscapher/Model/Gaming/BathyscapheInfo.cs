/*
 * Snapshots a bathyscaphe's speeds, power, weight, capacity, extraction speed, accelerator and
 * installed detail levels into fields at construction. If either argument is null the constructor
 * returns early, so every field keeps its default and detailLevels stays null.
 */
namespace DrasaRa.Bathyscapher.Model.Gaming
{
	using Details;
	using Boosting;
	/// <summary>
	/// Представление о батискафе
	/// </summary>
	public class BathyscapheInfo
	{	
		public BathyscapheInfo(Bathyscaphe bathyscaphe, BathyscapheModule module)
		{
			if (bathyscaphe == null || module == null)
			{
				return;
			}

			this.id = bathyscaphe.Id;
			this.name = bathyscaphe.BaseData.name;
			this.emptyHoldSpeed = bathyscaphe.PowerParam.Speed;
			// Unlike the other values, which are read straight from the bathyscaphe, the full-hold
			// speed is computed by the module.
			this.fullHoldSpeed = module.CalculateBathyscapheMinSpeed(bathyscaphe);
			this.power = bathyscaphe.PowerParam.OriginPower;
			this.weight = bathyscaphe.PowerParam.Weight;
			this.capacity = bathyscaphe.ResourceCapacityParam.OriginValue;
			this.extractionSpeed = bathyscaphe.ExtractionSpeedParam.OriginValue;
			this.accelerator = new AcceleratorInfo(bathyscaphe.Accelerator);
			// One slot per detail type, filled by casting each index to DetailType, so slot i
			// holds the level of type i; with three types, slots 0, 1 and 2 are filled.
			this.detailLevels = new int[DetailsUtils.DetailsTypeValuesCount];

			for (int i = 0; i < detailLevels.Length; i++)
			{
				var detail = bathyscaphe.GetInstalledDetail((DetailType)i);

				// A slot with no installed detail gets level 0.
				detailLevels[i] = detail != null ? detail.Level : 0;
			}
		}

		public readonly int id;
		public readonly string name;
		public readonly double emptyHoldSpeed;
		public readonly double fullHoldSpeed;
		public readonly double power;
		public readonly double weight;
		public readonly double capacity;
		public readonly double extractionSpeed;
		public readonly AcceleratorInfo accelerator;

		private int[] detailLevels = null;

		public int GetDetailLevel(DetailType type)
		{
			// The enum value is used directly as the index, matching how the constructor filled
			// the array.
			return detailLevels[(int)type];
		}
	}
}
