/*
 * Holds the air reserve in a reactive property and derives event streams from its changes. Manual
 * pumping raises the reserve up to airCapacity. A hard-currency purchase sets it to
 * extendAirCapacity. TakeAir lowers it and returns how much of a time step the air covered.
 * Comparing consecutive reserve values produces the empty, appear, alert and mode-change events.
 * TakeAir sees the teleport state only after PostInit, and the reserve is saved as a string under
 * one JSON key.
 */
using System;
using SimpleJSON;
using DrasaRa.Bathyscapher.Model.Saving;
using UniRx;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using TorroLor;

namespace DrasaRa.Bathyscapher.Model.Gaming
{
	public class OxygenStorage : IEncodable, IPostInitiable
	{
		public class Base
		{
			public readonly PFloat airCapacity;
			public readonly float airCharge;
			public readonly float emptyAirCharge;
			public readonly float extendAirCapacity;
			public readonly float airAlert;

			public readonly float airPush;
			public readonly long airPushDelta;

			public readonly CurrencyAmount extendAirCost;


			public Base (JSONNode node)
			{
				airCapacity = (PFloat)node ["air_capacity"].AsFloat;
				airCharge = node ["air_charge"].AsFloat;
				emptyAirCharge = node ["empty_air_charge"].AsFloat;
				extendAirCapacity = node ["extend_air_capacity"].AsFloat;
				extendAirCost = new CurrencyAmount ((PDouble)node ["extend_air_cost"].AsDouble);
				airAlert = node ["air_alert"].AsFloat;
				airPush = node ["air_push"].AsFloat;
				airPushDelta = node ["air_push_delta"].AsLong;
			}
		}


		private const string reserveKey = "rsrv";

		public readonly Base baseData;

		private IProvidersRepository repository;
		private IGamingManagerProvider gamingManagerProvider;
		private ReactiveProperty<PFloat> reserve;
		private Subject<Null> onTakeLotOfAir = new Subject<Null> ();
		private Subject<float> onManualPumping = new Subject<float> ();
		private Subject<float> onPayPumping = new Subject<float> ();


		public OxygenStorage (Base baseData, JSONNode saveData, IProvidersRepository repository)
		{
			this.baseData = baseData;
			this.repository = repository;

			// Without save data, the reserve starts empty at 0.
			reserve = new ReactiveProperty<PFloat> (saveData != null ? PFloat.Parse (saveData [reserveKey].Value) : (PFloat)0f);
			OnReserveChanged = reserve.Select (v => (float)v);

			OnPumping = onManualPumping.Merge (onPayPumping);
			// Pairwise pairs each new value with the previous one. Because of this, the streams
			// below fire only when a threshold is crossed, not while the reserve stays past it.
			var reserveChanged = OnReserveChanged.Pairwise ();
			// Fires on every paid pumping, and also when the reserve drops from above airCapacity
			// to at or below it.
			OnModeChange = onPayPumping.Select (_ => (Null)null)
				.Merge (reserveChanged.Where (IsModeChanged).Select (_ => (Null)null));
			OnOxygenEmpty = reserveChanged.Where (pair => pair.Current <= 0f && pair.Previous > 0f).Select (_ => (Null)null);
			OnOxygenAppear = reserveChanged.Where (pair => pair.Current > 0f && pair.Previous <= 0f).Select (_ => (Null)null);
			// With airAlert 10, a fall from 12 to 9 fires once, but a later fall from 9 to 5 does
			// not.
			OnAirAlert = reserveChanged.Where (pair => pair.Current <= baseData.airAlert && pair.Previous > baseData.airAlert).Select (_ => (Null)null);
		}


		public float Reserve
		{
			get { return reserve.Value; }
			set { reserve.Value = (PFloat)value; }
		}
		public bool IsAirAlert { get { return Reserve <= baseData.airAlert; } }
		public bool IsEmpty { get { return Reserve <= 0f; } }
		public float ReserveAmount
		{
			get
			{
				if (baseData.airCapacity == (PFloat)0f) {
					return 0f;
				}

				// Fill fraction of the normal capacity: a reserve of 30 with capacity 60 gives
				// 0.5.
				return (float)((PFloat)Reserve / baseData.airCapacity);
			}
		}
		public float ExtendReserveAmount
		{
			get
			{
				if (baseData.extendAirCapacity == 0f) {
					return 0f;
				}

				// The same fraction, measured against extendAirCapacity.
				return (float)Reserve / (float)baseData.extendAirCapacity;
			}
		}
		/// <summary>
		/// A reserve exactly at capacity still allows buying; only a reserve above airCapacity
		/// refuses it.
		/// </summary>
		public bool CanBuyPumping { get { return (PFloat)Reserve <= baseData.airCapacity; } }

		public IObservable<float> OnReserveChanged { get; private set; }
		public IObservable<Null> OnTakeLotOfAir { get { return onTakeLotOfAir; } }
		public IObservable<float> OnManualPumping { get { return onManualPumping; } }
		public IObservable<float> OnPayPumping { get { return onPayPumping; } }
		public IObservable<float> OnPumping { get; private set; }
		public IObservable<Null> OnOxygenAppear { get; private set; }
		public IObservable<Null> OnOxygenEmpty { get; private set; }
		public IObservable<Null> OnAirAlert { get; private set; }
		public IObservable<Null> OnModeChange { get; private set; }


		public void ManualPumping ()
		{
			float value = Reserve;
			// A reserve already above capacity is left untouched instead of being cut down to
			// capacity.
			if ((PFloat)value > baseData.airCapacity) {
				return;
			}

			// Adds one airCharge, capped at capacity. For example, reserve 50, charge 20 and
			// capacity 60 give 60.
			value = UnityEngine.Mathf.Min (Reserve + baseData.airCharge, (float)baseData.airCapacity);
			reserve.Value = (PFloat)value;
			onManualPumping.OnNext (value);
		}

		public void ManualPumping (float time)
		{
			float value = Reserve;
			if ((PFloat)value > baseData.airCapacity) {
				return;
			}

			// Works like the parameterless overload, but adds the given amount instead of
			// airCharge.
			value = UnityEngine.Mathf.Min (Reserve + time, (float)baseData.airCapacity);
			reserve.Value = (PFloat)value;
			onManualPumping.OnNext (value);
		}

		public void BuyPumping (Block onPay, FailBlock onFail)
		{
			if (!CanBuyPumping) {
				TorroLor.DelegateUtils.SafeInvoke (onFail);
				return;
			}

			// The reserve changes only in the success callback. On failure, onFail is passed
			// straight through and this class changes nothing.
			repository.ShopingProvider.SpendHardCurrency (baseData.extendAirCost, () => {
				// Sets rather than adds, so any remaining air is replaced by extendAirCapacity.
				reserve.Value = (PFloat)baseData.extendAirCapacity;
				onPayPumping.OnNext (Reserve);
				if (onPay != null) {
					onPay ();
				}
				DrasaRa.Bathyscapher.Model.Analytics.AnalyticsManager.Instance.PurchaseOfOxygen(baseData.extendAirCost);
			}, onFail);
		}

		public float TakeAir (float dt)
		{
			// While the teleport is shown, no air is used and the whole step counts as covered.
			if (gamingManagerProvider != null && gamingManagerProvider.TeleportIsShow) {
				return dt;
			}

			float local = Reserve;
			// An empty reserve covers none of the step.
			if (local == 0f) {
				return 0f;
			}

			local -= dt;
			if (local > 0f) {
				reserve.Value = (PFloat)local;
				return dt;
			}

			// Partial coverage: a reserve of 2 with dt 5 gives local -3, and the method returns 2,
			// the time the air lasted. The reserve becomes 0 and a save is requested.
			float restTime = dt + local ;
			restTime = restTime > 0f ? restTime : 0f;
			local = 0f;
			reserve.Value = (PFloat)local;

			if (repository != null) {
				repository.SaveProvider.TryToSave ();
			}

			return restTime;
		}

		public void TakeLotOfAir (float dt)
		{
			// Uses air like TakeAir but discards the covered time, then emits OnTakeLotOfAir.
			TakeAir (dt);
			onTakeLotOfAir.OnNext (null);
		}


		void IPostInitiable.PostInit ()
		{
			// Resolved after construction. Until this runs, TakeAir skips the teleport check.
			gamingManagerProvider = repository.GamingManagerProvider;
		}

		#region IEncodable methods

		JSONNode IEncodable.ToJSON ()
		{
			JSONObject obj = new JSONObject ();
			obj [reserveKey] = reserve.Value.ToString ();

			return obj;
		}

		private bool IsModeChanged (UniRx.Pair<float> reserves)
		{
			// For example, with capacity 60, a drop from 80 to 59 counts, but a drop from 59 to 40
			// does not.
			return (PFloat)reserves.Current <= baseData.airCapacity && (PFloat)reserves.Previous > baseData.airCapacity;
		}
		#endregion
	}
}
