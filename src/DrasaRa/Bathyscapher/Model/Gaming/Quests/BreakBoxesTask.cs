/*
 * Counts box rewards taken from the ocean reward processor's box processor and completes when the
 * count reaches the configured total. Only the count is saved; the total comes from config or the
 * copy constructor.
 */
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using SimpleJSON;
using UniRx;

namespace DrasaRa.Bathyscapher.Model.Gaming.Quests
{
	public sealed class BreakBoxesTask : Task
	{
		private const string totalKey = "total";
		private const string amountKey = "amount";
		private PInt total;
		private PInt amount = 0;
		
		public BreakBoxesTask(JSONNode json) : base(json)
		{
			JSONNode data = json[dataKey];
			total = data[totalKey].AsInt;
		}
		
		public BreakBoxesTask(Task task) : base(task)
		{
			// Copies only the configured total, so progress starts at zero; the given task must be
			// a BreakBoxesTask.
			this.total = (task as BreakBoxesTask).total;
		}
		
		public int Amount
		{
			get { return amount; }
		}

		public int Total
		{
			get { return total; }
		}

		public override float Percent
		{
			get { return (float)amount / (float)total; }
		}
		
		protected override JSONNode ToJSONData()
		{
			return new JSONObject()
			{ [amountKey] = amount.ToString() };
		}
		
		public override void ReadSave(JSONNode saveData)
		{
			amount = PInt.Parse(saveData[amountKey].Value);
		}

		public override void StartTask(IGamingState gamingState)
		{
			gamingState.OceanRewardProcessor.BoxProcessor.OnRewardTaken.Subscribe(_ => OnRewardTaken()).AddTo(subscription);
		}
		
		private void OnRewardTaken()
		{
			// Each reward taken adds one. With total 3, the third event completes the task and
			// unsubscribes, while earlier events only push an update.
			amount++;
			if (total <= amount)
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
