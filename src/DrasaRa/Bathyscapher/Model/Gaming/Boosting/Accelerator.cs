/*
 * Models a booster that alternates between a filling phase and a working phase, advanced by Tick.
 * While filling, the timer counts up toward fillTime. Activate turns the filled fraction into a
 * share of the level's work time, applies the configured effects through the data mediator, and
 * starts counting down. When the work time runs out, Reset returns the booster to filling, and the
 * leftover step time is spent on filling. The timer, level and multiplier are saved and restored
 * under short JSON keys.
 */
using System;
using TorroLor.Utils.Collections;
using SimpleJSON;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using System.Collections.Generic;
using DrasaRa.Bathyscapher.Model.Saving;
using UniRx;
using TorroLor;

namespace DrasaRa.Bathyscapher.Model.Gaming.Boosting
{
	public class Accelerator : ITickable, IEncodable
	{
		/// <summary>
		/// Configuration read from JSON: the two multipliers, timer thresholds for the filling
		/// phase, effect numbers passed to the mediator, and one work time per level.
		/// </summary>
		public class Base : BaseEntity
		{
			public readonly float multiplier;
			public readonly float weakMultiplier;
			public readonly float fillTime;
			public readonly float enableTime;
			public readonly float powerupTime;


			public Base(JSONNode node) : base (node)
			{
				multiplier = node["multiplier"].AsFloat;
				weakMultiplier = node["weak_multiplier"].AsFloat;
				fillTime = node["fill_time"].AsFloat;
				enableTime = node["enable_time"].AsFloat;
				powerupTime = node["powerup_time"].AsFloat;

				CreateEffectsList (node["effects"].AsArray);
				CreateWorkTimesList (node["work_times"].AsArray);
			}


			public IList<int> Effects { get; private set; }
			public IList<float> WorkTimes { get; private set; }

			private void CreateEffectsList (JSONArray array)
			{
				List<int> list = new List<int>();
				for (int i = 0; i < array.Count; i++) {
					list.Add (array [i].AsInt);
				}
				Effects = list.ToImmutable ();
			}

			private void CreateWorkTimesList (JSONArray array)
			{
				List<float> list = new List<float>();
				for (int i = 0; i < array.Count; i++) {
					list.Add (array[i].AsFloat);
				}
				WorkTimes = list.ToImmutable ();
			}
		}


		/// <summary>
		/// Keys shared by ToJSON and FromJSON. Renaming them stops existing saves from loading
		/// these fields.
		/// </summary>
		private const string isFillingKey = "is_fll";
		private const string timerKey = "tmr";
		private const string levelKey = "lvl";
		private const string activatedMultiplierKey = "mltplr";

		public readonly Base baseData;

		private Subject<Null> onStartFill = new Subject<Null> ();
		private Subject<Null> onStartWork = new Subject<Null> ();
		private Subject<Null> onFull = new Subject<Null> ();
		private bool isFilling;
		private PFloat timer;
		private PInt level;
		private PFloat activatedMultiplier;

		private BathyscapheDataMediator dataMediator;


		private Accelerator () {}

		public Accelerator (Base baseData, BathyscapheDataMediator dataMediator, Accelerator prototype = null)
		{
			this.baseData = baseData;
			this.dataMediator = dataMediator;

			// Reset first puts the accelerator into an empty filling state and emits OnStartFill,
			// then a prototype overrides the saved fields. IsFull is not copied, so it starts
			// false.
			Reset ();
			if (prototype != null) {
				isFilling = prototype.isFilling;
				timer = prototype.timer;
				level = prototype.level;
				activatedMultiplier = prototype.activatedMultiplier;
			}
		}


		public float Timer { get { return timer; } }
		/// <summary>
		/// For example, timer 5 with fillTime 20 gives 0.25. While working, it reads 0.
		/// </summary>
		public float FillRatio { get { return IsFilling ? timer.Value / baseData.fillTime : 0f; } }
		public int Level {
			get { return level; }
			// Any level below 1 is stored as 1.
			private set { level = (PInt)(value > 0 ? value : 1); }
		}
		public bool IsFilling { get { return isFilling; } }
		public bool IsLocked { get { return IsFilling && timer < (PFloat)baseData.enableTime; } }
		public bool IsInWeakMode { get { return IsFilling && timer < (PFloat)baseData.powerupTime; } }
		public bool IsInDefaultMode { get { return IsFilling && !IsInWeakMode; } }
		public bool IsWorking { get { return !IsFilling; } }
		/// <summary>
		/// While filling, the multiplier is weak before powerupTime and full after it. While
		/// working, it is the value captured at activation.
		/// </summary>
		public float CurrentMultiplier { get { return IsFilling ? (IsInWeakMode ? baseData.weakMultiplier : baseData.multiplier) : activatedMultiplier; } }
		public bool IsFull { get; private set; }
		public float CurrentWorkTime { get { return GetWorkTimeForLevel (Level); } }

		public IObservable<Null> OnStartFill { get { return onStartFill; } }
		public IObservable<Null> OnStartWork { get { return onStartWork; } }
		public IObservable<Null> OnFull { get { return onFull; } }


		/// <summary>
		/// A missing node yields null. The result carries only the saved state, with no
		/// configuration or mediator.
		/// </summary>
		public static Accelerator FromJSON (JSONNode json)
		{
			if (json == null || json.Tag == JSONNodeType.None) {
				return null;
			}
			Accelerator accelerator = new Accelerator ();
			accelerator.isFilling = json [isFillingKey].AsBool;
			accelerator.timer = PFloat.Parse (json [timerKey].Value);
			accelerator.level = PInt.Parse (json [levelKey].Value);
			accelerator.activatedMultiplier = PFloat.Parse (json [activatedMultiplierKey].Value);

			return accelerator;
		}

		public bool Activate ()
		{
			// Activation is refused while working and until the filling timer reaches enableTime.
			if (!IsFilling || IsLocked) {
				return false;
			}

			// The work time is proportional to how full the booster was. With fillTime 20, timer
			// 10 and a level work time of 30, the timer becomes 15.
			PFloat ratio = timer / (PFloat)baseData.fillTime;
			// Read before isFilling is cleared, because once working, CurrentMultiplier returns
			// the stored activatedMultiplier instead of the filling multipliers.
			float multiplier = CurrentMultiplier;
			timer = (PFloat)GetWorkTimeForLevel (level) * ratio;
			ActivateEffects (multiplier, timer);
			onStartWork.OnNext (null);
			IsFull = false;
			isFilling = false;
			return true;
		}

		/// <summary>
		/// Caps a time step to one phase. Filling caps at fillTime unless the booster is already
		/// full; working caps at the level's work time.
		/// </summary>
		public float CalculateTimeToProcess (float time)
		{
			if (IsFilling) {
				return IsFull ? time : System.Math.Min (time, baseData.fillTime);
			}
			return System.Math.Min (time, GetWorkTimeForLevel (level));
		}

		public void Tick (float dt)
		{
			if (IsFilling) {
				FillTick (dt);
			} else if (IsWorking) {
				// If the work time ends inside this step, WorkTick has already reset to filling,
				// and the recursive call spends the leftover on filling.
				float extraTime = WorkTick (dt);
				if (extraTime > 0f)
					Tick (extraTime);
			}
		}

		/// <summary>
		/// Work time of the highest configured level, which is the last WorkTimes entry.
		/// </summary>
		public float GetMaxWorkTime ()
		{
			return GetWorkTimeForLevel (baseData.WorkTimes.Count);
		}

		public float GetWorkTimeForLevel (int level)
		{
			if (baseData.WorkTimes.Count == 0) {
				return 0f;
			}

			// Levels beyond the table use its last entry; with three entries, level 5 uses index
			// 2. Levels below 1 give a negative index and return 0.
			int idx = UnityEngine.Mathf.Min (level - 1, baseData.WorkTimes.Count - 1);
			if (idx < 0 || idx >= baseData.WorkTimes.Count) {
				return 0f;
			}

			return baseData.WorkTimes [idx];
		}

		public void SetDataFromParam (Gaming.BathyscapheParameters.AcceleratorParameter acceleratorParam)
		{
			if (acceleratorParam == null) {
				return;
			}
			Level = acceleratorParam.Level;
		}


		private void FillTick (float dt)
		{
			// Once full, further ticks are ignored. Overflow past fillTime is clamped, so OnFull
			// fires once per fill.
			if (IsFull) {
				return;
			}

			timer += (PFloat)dt;
			if (timer > (PFloat)baseData.fillTime) {
				timer = (PFloat)baseData.fillTime;
				IsFull = true;
				onFull.OnNext (null);
			}
		}

		private float WorkTick (float dt)
		{
			timer -= (PFloat)dt;
			if (timer <= (PFloat)0) {
				// Returns how far the countdown went past zero. For example, timer 1 and dt 3
				// return 2, after switching back to filling.
				float extraTime = (float)-timer;
				Reset ();
				return extraTime;
			}
			return 0f;
		}

		private void ActivateEffects (float multiplier, float workTime)
		{
			// Without a mediator, no effects are applied and activatedMultiplier keeps its
			// previous value.
			if (dataMediator == null) {
				return;
			}

			activatedMultiplier = (PFloat)multiplier;
			for (int i = 0; i < baseData.Effects.Count; i++) {
				dataMediator.CreateAndApplyEffect (baseData.Effects[i], multiplier, workTime);
			}
		}

		/// <summary>
		/// Returns to an empty filling state and emits OnStartFill. The level and
		/// activatedMultiplier are kept.
		/// </summary>
		private void Reset ()
		{
			IsFull = false;
			isFilling = true;
			timer = (PFloat)0f;
			onStartFill.OnNext (null);
		}

		#region IEncodable Methods

		JSONNode IEncodable.ToJSON ()
		{
			JSONObject obj = new JSONObject ();
			obj [isFillingKey] = isFilling;
			// The values are written as strings so that the Parse calls in FromJSON can read them
			// back.
			obj [timerKey] = timer.ToString ();
			obj [levelKey] = level.ToString ();
			obj [activatedMultiplierKey] = activatedMultiplier.ToString ();

			return obj;
		}

		#endregion
	}
}
