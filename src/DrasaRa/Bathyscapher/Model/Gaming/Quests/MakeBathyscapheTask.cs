/*
 * Task that completes once a bathyscaphe with at least the configured id exists. StartTask
 * finishes at once when the id is 0 or the current bathyscaphe already meets it; otherwise it
 * waits for a crafted bathyscaphe whose id reaches the target.
 */
using SimpleJSON;
using UniRx;

namespace DrasaRa.Bathyscapher.Model.Gaming.Quests
{
	public sealed class MakeBathyscapheTask : Task
	{
		private const string bathyscapheIdKey = "bth_id";
		private int bathyscapheId;

		public MakeBathyscapheTask(JSONNode json) : base(json)
		{
			bathyscapheId = json[dataKey][bathyscapheIdKey].AsInt;
		}
		
		public MakeBathyscapheTask(Task task) : base(task)
		{
			this.bathyscapheId = (task as MakeBathyscapheTask).bathyscapheId;
		}
		
		public int BathyscapheId
		{
			get { return this.bathyscapheId; }
		}
		
		public override void StartTask(IGamingState state)
		{
			if (bathyscapheId == 0)
			{
				completed = true;
				return;
			}

			Bathyscaphe bathyscaphe = state.BathyscapheModule.Bathyscaphe;
			if (bathyscaphe.Id >= bathyscapheId)
			{
				completed = true;
				return;
			}
			
			// Ids compare with >=, so crafting id 4 also satisfies a target of 3.
			state.BathyscapheModule.OnBathyscapheCrafted.Where((b) => b.Id >= bathyscapheId).Subscribe(OnBathyscapheCrafted).AddTo(subscription);
		}
		
		public override void ReadSave(JSONNode saveData)
		{
			// The save stores the target id itself, read back through the node's implicit int
			// conversion.
			this.bathyscapheId = saveData[bathyscapheIdKey];			
		}
		
		protected override JSONNode ToJSONData()
		{
			return new JSONObject()
			{ [bathyscapheIdKey] = bathyscapheId};
		}
		
		
		private void OnBathyscapheCrafted(Bathyscaphe bathyscaphe)
		{
			Completed = true;
			RxUtils.SafeUnsubscribe(ref subscription);
		}
	}
}
