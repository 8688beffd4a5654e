using System;
using SimpleJSON;
using UniRx;

namespace DrasaRa.Bathyscapher.Model.Gaming.BathyscapheParameters
{
	/// <summary>
	/// A parameter with one value. A recalculation starts RecalculatingValue from the subclass's
	/// start value, effects multiply it, and applying publishes it as Value. OriginValue is the
	/// start value alone, without effects.
	/// </summary>
	public abstract class SimpleBathyscapheParameter : BathyscapheParameter
	{
		private const string valueKey = "vl";
		private const string originValueKey = "orgn_vl";

		private Subject<SimpleBathyscapheParameter> onValueUpdated = new Subject<SimpleBathyscapheParameter>();


		/// <summary>
		/// Built from save data, the parameter only carries values for a prototype.
		/// </summary>
		protected SimpleBathyscapheParameter (JSONNode json) : base (null)
		{
			Value = json [valueKey].AsFloat;
			OriginValue = json [originValueKey].AsFloat;
		}

		protected SimpleBathyscapheParameter (Bathyscaphe bathyscaphe, SimpleBathyscapheParameter prototype = null) : base (bathyscaphe)
		{
			if (prototype != null) {
				Value = prototype.Value;
				OriginValue = prototype.OriginValue;
			}
		}


		public float Value { get; private set; }

		public float OriginValue { get; private set; }

		public float RecalculatingValue { get; set; }

		public IObservable<SimpleBathyscapheParameter> OnValueUpdated { get { return onValueUpdated; } }


		protected abstract float GetStartRecalculatingValue ();

		protected override void PrepareForRecalculate ()
		{
			RecalculatingValue = GetStartRecalculatingValue ();
		}

		protected override void ApplyRecalculatedParameters ()
		{
			OriginValue = GetStartRecalculatingValue ();
			Value = RecalculatingValue;
			onValueUpdated.OnNext (this);
		}

		protected override void FillJSON (JSONNode node)
		{
			node [valueKey] = Value;
			node [originValueKey] = OriginValue;
		}
	}
}
