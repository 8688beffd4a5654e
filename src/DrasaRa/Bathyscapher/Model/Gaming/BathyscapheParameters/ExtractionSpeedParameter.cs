/*
 * Parameter whose starting value for recalculation is the mediator's extraction speed multiplied
 * by the harvester's power. For example, speed 2 and power 1.5 give 3.
 */
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.BathyscapheParameters
{
	public sealed class ExtractionSpeedParameter : SimpleBathyscapheParameter
	{
		private BathyscapheDataMediator dataProvider;


		public ExtractionSpeedParameter (JSONNode json) : base (json)
		{
		}

		public ExtractionSpeedParameter (Bathyscaphe bathyscaphe, BathyscapheDataMediator provider, ExtractionSpeedParameter prototype = null) 
			: base (bathyscaphe, prototype)
		{
			dataProvider = provider;
		}
		

		protected override float GetStartRecalculatingValue ()
		{
			float value = dataProvider.ExtractionSpeed;
			value *= bathyscaphe.Harvester.Power;
			return value;
		}
	}
}
