/*
 * Builds resource packs from the meta level's providers. Process runs each provider's timed
 * extraction over a scaled time step into a fresh pack, while CalculatePackForTime estimates
 * output arithmetically without touching provider state.
 */
using TorroLor;
using TorroLor.Utils;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;

namespace DrasaRa.Bathyscapher.Model.Gaming.Storaging
{
	using System.Diagnostics;

	public class ResourceProcessor
	{
		private MetaLevel metaLevel;
		private ResourceFactory factory;

		public ResourceProcessor(MetaLevel metaLevel, ResourceFactory factory)
		{
			this.metaLevel = metaLevel;
			this.factory = factory;
		}

		public ResourcePack Process(float dt, double processSpeed)
		{
			// Scales the step by processSpeed; for example, 0.5 seconds at speed 2 extracts one
			// second of production.
			var realDeltaTime = (float)(dt * processSpeed);
			var pack = new ResourcePack(factory);
			foreach (var provider in metaLevel.ResourceProviders)
				provider.Extract(realDeltaTime, pack);
			
			return pack;
		}

		public ResourcePack CalculatePackForTime(float resourceTime, double processSpeed)
		{
			var resource = new ResourcePack(factory);
			foreach (var provider in metaLevel.ResourceProviders)
			{
				var amount = provider.ProductionSpeed * resourceTime * processSpeed;
				// Each provider contributes at least 1. For example, a rate of 0.1 over 3 seconds
				// at speed 1 gives 0.3, which is raised to 1.
				resource.AddResource(provider.ResourceId, amount < 1 ? 1 : amount);
			}
			
			return resource;
		}
	}
}
