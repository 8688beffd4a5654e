/*
 * Tracks flags collected since the task began by storing a baseline of the processor's total
 * collected flags and comparing later totals against it. The baseline is saved, so a reloaded task
 * keeps measuring from the same point.
 */
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming.LocationFlags;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using SimpleJSON;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.Gaming.Quests
{
	public sealed class CollectFlagsTask : Task
	{
		private const string totalKey = "total";
		private const string startFlagsKey = "start_flags";
		private PInt total;
		/// <summary>
		/// -1 means there is no baseline yet; StartTask replaces it with the current total unless
		/// ReadSave restored one.
		/// </summary>
		private PInt startFlags = -1;
		private LocationFlagsProcessor flagsProcessor;
		
		public CollectFlagsTask(JSONNode json) : base(json)
		{
			JSONNode data = json[dataKey];
			total = data[totalKey].AsInt;
		}
		
		public CollectFlagsTask(Task task) : base(task)
		{
			this.total = (task as CollectFlagsTask).total;
		}
		
		/// <summary>
		/// Reads the processor that StartTask sets, so it is only usable after the task has
		/// started.
		/// </summary>
		public int Amount
		{
			get { return flagsProcessor.TotalCollectedFlags - startFlags; }
		}

		public int Total
		{
			get { return total; }
		}

		public override float Percent
		{
			get { return Amount / (float)total; }
		}
		
		protected override JSONNode ToJSONData()
		{
			return new JSONObject()
			{ [startFlagsKey] = startFlags.ToString() };
		}
		
		public override void ReadSave(JSONNode saveData)
		{
			startFlags = PInt.Parse(saveData[startFlagsKey].Value);
		}

		public override void StartTask(IGamingState gamingState)
		{
			flagsProcessor = gamingState.Journey.LocationFlagsProcessor;
			if (startFlags == -1)
				startFlags = flagsProcessor.TotalCollectedFlags;
			flagsProcessor.OnCollectedFlagsChange.Subscribe(OnCollectedFlagsChange).AddTo(subscription);
		}

		private void OnCollectedFlagsChange(PInt flags)
		{
			// For example, with baseline 10 and total 3, a new total of 12 only pushes an update,
			// while 13 completes the task.
			if (flags - startFlags >= total)
			{
				Completed = true;
				RxUtils.SafeUnsubscribe(ref subscription);
			}
			else
			{
				onUpdate.OnNext(null);
			}
		}
	}
}
