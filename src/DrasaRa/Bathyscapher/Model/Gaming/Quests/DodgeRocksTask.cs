/*
 * Counts rock dodges reported through QuestManager's OnDodgeRocks stream and completes when the
 * count reaches the configured total. The count is saved; the total comes from config or the copy
 * constructor.
 */
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using SimpleJSON;
using UniRx;

namespace DrasaRa.Bathyscapher.Model.Gaming.Quests
{
	public sealed class DodgeRocksTask : Task
	{
		private const string totalKey = "total";
		private const string amountKey = "amount";
		private PInt total;
		private PInt amount = 0;
		
		public DodgeRocksTask(JSONNode json) : base(json)
		{
			JSONNode data = json[dataKey];
			total = data[totalKey].AsInt;
		}
		
		public DodgeRocksTask(Task task) : base(task)
		{
			// Only the total is copied, so progress starts again from zero.
			this.total = (task as DodgeRocksTask).total;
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
			gamingState.QuestManager.OnDodgeRocks.Subscribe(_ => OnDodgeRocks()).AddTo(subscription);
		}

		private void OnDodgeRocks()
		{
			// Each dodge adds one. With total 5, dodges one to four push an update, and the fifth
			// completes the task and drops the subscription.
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
