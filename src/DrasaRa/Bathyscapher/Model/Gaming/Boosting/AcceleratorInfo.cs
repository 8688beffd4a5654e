/*
 * Read-only view of an accelerator's multipliers, level and work time. Each property returns zero
 * when no accelerator was given.
 */
namespace DrasaRa.Bathyscapher.Model.Gaming.Boosting
{
	public class AcceleratorInfo
	{
		private Accelerator accelerator;

		public AcceleratorInfo (Accelerator accelerator)
		{
			this.accelerator = accelerator;
		}

		public float Multiplier { get { return accelerator != null ? accelerator.baseData.multiplier : 0f; } }
		public float WeakMultiplier { get { return accelerator != null ? accelerator.baseData.weakMultiplier : 0f; } }
		public int Level { get { return accelerator != null ? accelerator.Level : 0; } }
		/// <summary>
		/// Goes through Level, so the clamping rules of GetWorkTimeForLevel apply.
		/// </summary>
		public float WorkTime { get { return accelerator != null ? accelerator.GetWorkTimeForLevel (Level) : 0f; } }

		public float GetWorkTime (int level)
		{
			return accelerator.GetWorkTimeForLevel (level);
		}
	}
}
