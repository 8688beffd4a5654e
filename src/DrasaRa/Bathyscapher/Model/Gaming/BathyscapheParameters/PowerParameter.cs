/*
 * Keeps a bathyscaphe's engine power, weight and speeds, saves them and recomputes them. The JSON
 * constructor restores the five saved values with no bathyscaphe or mediator; the other
 * constructor copies them from a prototype. Recalculation takes two steps: PrepareForRecalculate
 * seeds RecalculatingPower from the engine, effects change it, and ApplyRecalculatedParameters
 * commits it, sums the details' weight, derives both speeds and notifies subscribers.
 */
using System;
using SimpleJSON;
using UniRx;

namespace DrasaRa.Bathyscapher.Model.Gaming.BathyscapheParameters
{
	/// <summary>
	/// Engine power against the weight of the installed details. Speed (km/h) is the mediator's
	/// maximum speed factor scaled by power / (power + weight), so it grows with power but never
	/// reaches the factor; e.g. factor 100, power 30 and weight 10 t give 75 km/h. SpeedInSecond is
	/// the same speed in metres per second. Effects multiply RecalculatingPower.
	/// </summary>
	public class PowerParameter : BathyscapheParameter
	{
		/// <summary>
		/// Save keys; FillJSON and the JSON constructor must use the same ones.
		/// </summary>
		private const string powerKey = "pwr";
		private const string originPowerKey = "orgn_pwr";
		private const string weightKey = "wght";
		private const string speedKey = "spd";
		private const string speedOriginKey = "spd_orgn";

		/// <summary>
		/// E.g. 72 km/h times 1000/3600 gives 20 m/s.
		/// </summary>
		private const double kilometersPerHourToMetersPerSecond = 1000.0 / 3600.0;

		private BathyscapheDataMediator dataProvider;

		private Subject<PowerParameter> onParametersUpdated = new Subject<PowerParameter>();


		public PowerParameter (JSONNode json) : base (null)
		{
			Power = json [powerKey].AsDouble;
			OriginPower = json [originPowerKey].AsDouble;
			Weight = json [weightKey].AsDouble;
			Speed = json [speedKey].AsDouble;
			SpeedOrigin = json [speedOriginKey].AsDouble;
		}

		public PowerParameter (Bathyscaphe bathyscaphe, BathyscapheDataMediator provider, PowerParameter prototype = null)
			: base (bathyscaphe)
		{
			dataProvider = provider;
			if (prototype != null) {
				Power = prototype.Power;
				OriginPower = prototype.OriginPower;
				Weight = prototype.Weight;
				Speed = prototype.Speed;
				SpeedOrigin = prototype.SpeedOrigin;
			}
		}


		public double Power { get; private set; }

		public double OriginPower { get; private set; }

		public float RecalculatingPower { get; set; }

		/// <summary>
		/// In tons.
		/// </summary>
		public double Weight { get; private set; }

		public double Speed { get; private set; }

		public double SpeedInSecond { get { return Speed * kilometersPerHourToMetersPerSecond; } }

		public double SpeedInSecondOrigin { get { return SpeedOrigin * kilometersPerHourToMetersPerSecond; } }

		public IObservable<PowerParameter> OnParametersUpdated { get { return onParametersUpdated; } }

		private double SpeedOrigin { get; set; }


		protected override void PrepareForRecalculate ()
		{
			// With no engine the power starts at 0, so speed comes out 0 unless effects add power.
			RecalculatingPower = bathyscaphe.Engine != null ? bathyscaphe.Engine.Power : 0f;
		}

		protected override void ApplyRecalculatedParameters ()
		{
			OriginPower = bathyscaphe.Engine != null ? bathyscaphe.Engine.Power : 0f;
			Power = RecalculatingPower;
			// Weight is reset and summed before the speeds, since CalculateSpeed reads it.
			Weight = 0;
			foreach (var detail in bathyscaphe.InstalledDetails) {
				Weight += detail.WeightInTons;
			}
			Speed = CalculateSpeed (Power);
			// SpeedOrigin uses the engine's own power, so it is the speed without effects.
			SpeedOrigin = CalculateSpeed (OriginPower);
			// Subscribers hear of a change only here, after every value is updated.
			onParametersUpdated.OnNext (this);
		}

		protected override void FillJSON (JSONNode node)
		{
			node [powerKey] = Power;
			node [originPowerKey] = OriginPower;
			node [weightKey] = Weight;
			node [speedKey] = Speed;
			node [speedOriginKey] = SpeedOrigin;
		}

		private double CalculateSpeed (double power)
		{
			// A zero or negative sum returns 0 instead of dividing; e.g. factor 100, power 10 and
			// weight 30 give 25 km/h.
			return power + Weight > 0 ? dataProvider.MaxSpeedFactor * power / (power + Weight) : 0;
		}
	}
}
