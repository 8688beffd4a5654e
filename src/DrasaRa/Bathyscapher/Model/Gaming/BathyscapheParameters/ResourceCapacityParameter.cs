/*
 * Gives the hold's resource capacity: each recalculation starts from the mediator's start capacity
 * times the hold power, and the base class then applies effects and publishes the result.
 */
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.BathyscapheParameters
{
	/// <summary>
	/// Hold capacity is the mediator's base capacity multiplied by the hold power.
	/// </summary>
	public sealed class ResourceCapacityParameter : SimpleBathyscapheParameter
	{
		private BathyscapheDataMediator dataProvider;


		public ResourceCapacityParameter (JSONNode json) : base (json)
		{
		}

		public ResourceCapacityParameter (Bathyscaphe bathyscaphe, BathyscapheDataMediator provider, ResourceCapacityParameter prototype = null) 
			: base (bathyscaphe, prototype)
		{
			dataProvider = provider;
		}


		protected override float GetStartRecalculatingValue ()
		{
			float value = dataProvider.StartResourceCapacity;
			// E.g. a start capacity of 100 at hold power 1.5 starts at 150.
			value *= bathyscaphe.Hold.Power;
			return value;
		}
	}
}
