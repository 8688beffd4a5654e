/*
 * Base for per-bathyscaphe parameters that can enter a recalculation phase and be saved as JSON.
 * Setting OnRecalculation to true calls PrepareForRecalculate, and setting it back to false calls
 * ApplyRecalculatedParameters. ToJSON creates an empty object and lets the subclass fill it.
 */
using SimpleJSON;
using DrasaRa.Bathyscapher.Model.Saving;

namespace DrasaRa.Bathyscapher.Model.Gaming.BathyscapheParameters
{
	public abstract class BathyscapheParameter : IEncodable
	{
		protected readonly Bathyscaphe bathyscaphe;

		private bool onRecalculation;


		protected BathyscapheParameter (Bathyscaphe bathyscaphe)
		{
			this.bathyscaphe = bathyscaphe;
		}


		public bool OnRecalculation
		{
			get { return onRecalculation; }

			set
			{
				// Assigning the current value again does nothing, so each hook runs once per real
				// transition.
				if (onRecalculation == value) {
					return;
				}

				onRecalculation = value;
				if (onRecalculation) {
					PrepareForRecalculate ();
				} else {
					ApplyRecalculatedParameters ();
				}
			}
		}


		protected abstract void PrepareForRecalculate ();
		protected abstract void ApplyRecalculatedParameters ();
		protected abstract void FillJSON (JSONNode node);


		#region IEncodable Methods
		JSONNode IEncodable.ToJSON ()
		{
			var node = new JSONObject ();
			FillJSON (node);
			return node;
		}
		#endregion
	}
}
