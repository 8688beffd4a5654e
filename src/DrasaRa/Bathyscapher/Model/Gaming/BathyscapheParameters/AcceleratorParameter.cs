/*
 * Wraps the booster's level as a bathyscaphe parameter: it supplies Booster.Level as the starting
 * value for recalculation, and Level returns the current Value cast to an int.
 */
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.BathyscapheParameters
{
	public sealed class AcceleratorParameter : SimpleBathyscapheParameter
	{
		public AcceleratorParameter (JSONNode json) : base (json)
		{
		}

		public AcceleratorParameter (Bathyscaphe bathyscaphe, AcceleratorParameter prototype = null) 
			: base (bathyscaphe, prototype)
		{
		}


		public int Level { get { return (int)Value; } }


		protected override float GetStartRecalculatingValue ()
		{
			return bathyscaphe.Booster.Level;
		}
	}
}
