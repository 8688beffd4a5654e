/*
 * Task that completes once the meta level's location id reaches a configured target. The target
 * comes from config data, is copied by the copy constructor and round-trips through the save data.
 * StartTask either finishes at once or waits on location id changes.
 */
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using SimpleJSON;
using UniRx;

namespace DrasaRa.Bathyscapher.Model.Gaming.Quests
{
	public sealed class ArriveToLocationTask : Task
	{
		private const string locationIdKey = "lctn_id";
		private PInt locationId = 0;
		
		public ArriveToLocationTask(JSONNode json) : base(json)
		{
			this.locationId = json[dataKey][locationIdKey].AsInt;
		}
		
		public ArriveToLocationTask(Task task) : base(task)
		{
			this.locationId = (task as ArriveToLocationTask).locationId;
		}

		public int LocationId
		{
			get { return this.locationId; }
		}
		
		protected override JSONNode ToJSONData()
		{
			return new JSONObject()
			{ [locationIdKey] = locationId.ToString() };
		}
		
		public override void ReadSave(JSONNode saveData)
		{
			locationId = PInt.Parse(saveData[locationIdKey].Value);
		}

		public override void StartTask(IGamingState gamingState)
		{
			MetaLevel level = gamingState.Journey.LevelProcessor.MetaLevel;
			// A target of 0, or one already reached, finishes the task on start without
			// subscribing. For example, target 5 with current location 5 completes at once. Target
			// 5 at location 3 waits, and an event for id 4 is filtered out while 5 passes.
			if (locationId == 0 || locationId <= level.LocationId)
			{
				completed = true;
				return;
			}
			level.OnLocationIdChanged.Where(newLocId => newLocId >= locationId).Subscribe(OnLocationIdChanged).AddTo(subscription);
		}
		
		private void OnLocationIdChanged(int id)
		{
			RxUtils.SafeUnsubscribe(ref subscription);
			Completed = true;
		}
	}
}
