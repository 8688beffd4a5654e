/*
 * Task to gather a randomly chosen resource in an amount derived from a configured time, the
 * level's resource providers and the bathyscaphe's extraction speed. StartTask fills in the
 * resource id and the target while they are still at their -1 markers. It then adds the chosen
 * resource's share of each pack added to storage until the target is met. The amount and resource
 * id are saved; the target is not.
 */
using System.Collections.Generic;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using SimpleJSON;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.Gaming.Quests
{
	public sealed class CollectResourceTask : Task
	{
		private const string totalKey = "total";
		private const string amountKey = "amount";
		private const string idResourceKey = "id";
		private const string timeKey = "time";
		private ResourceAmount amount = (ResourceAmount)0;
		private ResourceAmount total = (ResourceAmount)(-1);
		private int resourceId = -1;
		private long time;
		
		public CollectResourceTask(JSONNode json) : base(json)
		{
			JSONNode data = json[dataKey];
			time = data[timeKey].AsLong;
		}
		
		public CollectResourceTask(Task task) : base(task)
		{
			time = (task as CollectResourceTask).time;
		}

		public ResourceAmount Amount
		{
			get { return amount; }
		}
		public ResourceAmount Total
		{
			get { return total; }
		}

		public int ResourceId
		{
			get { return resourceId; }
		}

		public override float Percent
		{
			get { return (float)amount.value.Value / (float)(double)total; }
		}
		
		protected override JSONNode ToJSONData()
		{
			return new JSONObject()
			{
				[amountKey] = amount.ToString(),
				[idResourceKey] = resourceId.ToString()
			};
		}
		
		public override void ReadSave(JSONNode saveData)
		{
			amount = new ResourceAmount(saveData[amountKey].Value);
			resourceId = saveData[idResourceKey].AsInt;
		}

		public override void StartTask(IGamingState gamingState)
		{
			if (resourceId == -1)
				resourceId = GetRandomResourceId(gamingState);
			// ToJSONData writes no target, so on a task restored through ReadSave it is still -1
			// and gets recomputed from the current speeds here.
			if (total == (ResourceAmount)(-1))
				total = CalculateTotalAmountResources(resourceId, time, gamingState);
			
			gamingState.BathyscapheModule.ResourceStorage.OnAddResourcePack.Subscribe(OnAddResourcePack).AddTo(subscription);
		}
		
		private void OnAddResourcePack(ResourcePack pack)
		{
			this.amount += pack.GetResourceAmount(resourceId);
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

		private int GetRandomResourceId(IGamingState gamingState)
		{
			IList<Resource> resources = gamingState.BathyscapheModule.ResourceStorage.AppearedResources;
			// Unity's integer Random.Range excludes the upper bound, so any index of the list can
			// be picked; the list needs at least one entry.
			var resource = resources[Random.Range(0, resources.Count)];
			return resource.Id;
		}

		private ResourceAmount CalculateTotalAmountResources(int resourceId, long time, IGamingState gamingState)
		{
			IEnumerator<ResourceProvider> nod = ((IEnumerable<ResourceProvider>)gamingState.Journey.LevelProcessor.MetaLevel.ResourceProviders).GetEnumerator();
			// Production speeds of every provider for this resource are multiplied together
			// starting from 1, so with no matching provider the factor stays 1. For example, time
			// 60, speeds 2 and 1.5, and extraction 0.5 give floor(60*3*0.5) = 90.
			float coeff = 1;
			while (nod.MoveNext())
			{
				if(nod.Current.ResourceId == resourceId)
					coeff *= (float)nod.Current.ProductionSpeed.value.Value;
			}

			float extractionSpeed = gamingState.BathyscapheModule.Bathyscaphe.ExtractionSpeedParam.OriginValue;
			
			ResourceAmount result = (ResourceAmount)Mathf.Floor(time * coeff * extractionSpeed);
			return result;
		}
	}
}
