using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using System.Collections.Generic;

namespace DrasaRa.Bathyscapher.Model.Gaming.Storaging
{
	using UnityEngine;

	public class ResourceUtils
	{
		/// <summary>
		/// Picks a reward id as the highest id among the storage's reward resources plus an offset
		/// drawn from probs. If that id cannot be created, the first key in probs that gives a
		/// creatable id is used instead, and null is returned when none does. The result holds that
		/// resource's estimated amount for the time, or null.
		/// </summary>
		public static ResourcePack CalculateResourcePack(float time,
			IDictionary<int, float> probs,
			Bathyscaphe bathyscaphe,
			ResourceProcessor processor,
			ResourceStorage storage,
			ResourceFactory factory)
		{
			if (time <= 0.0001f || probs == null) return null;

			var rewardResources = storage.GetRewardResources();
			int maxId = 0;
			foreach(Resource res in rewardResources)
				maxId = Mathf.Max(res.Id, maxId);
			
			var index = Common.RandomUtils.GetRandomKeyFromPorbabilityMap(probs);
			
			if(!factory.CanCreateResourceWithId(maxId + index))
			{
				var found = false;
				foreach(int i in probs.Keys)
				{
					if(!factory.CanCreateResourceWithId(maxId + i)) continue;
					index = i;
					found = true;
					break;
				}
				
				if(!found) return null;
			}
			maxId += index;
			
			var pack = processor.CalculatePackForTime(time, bathyscaphe.ExtractionSpeedParam.OriginValue);

			// The estimate only contains ids that some provider produces, so a chosen id with no
			// provider also yields null.
			Resource resource = pack.GetResource(maxId);
			if (resource != null)
			{
				return new ResourcePack(resource.Id, resource.Amount, factory);
			}

			return null;
		}
	}
}
