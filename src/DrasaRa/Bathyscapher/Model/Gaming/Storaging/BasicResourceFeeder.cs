using System.Collections.Generic;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using SimpleJSON;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.Gaming.Storaging
{
	/// <summary>
	/// Decides which resources float by in the ocean, and how often. An interval is drawn between
	/// the configured bounds and scaled by the bathyscaphe's accelerate value, which mineral storm
	/// effects shorten.
	/// </summary>
	public abstract class BasicResourceFeeder
	{
		protected readonly Base baseData;
		protected readonly IGamingState gamingState;
		protected readonly MetaLevel metaLevel;
		protected readonly BathyscapheModule module;
		protected readonly ResourceFactory factory;

		protected BasicResourceFeeder(Base baseData, IGamingState gamingState, MetaLevel metaLevel, BathyscapheModule module, ResourceFactory factory)
		{
			this.baseData = baseData;
			this.gamingState = gamingState;
			this.metaLevel = metaLevel;
			this.module = module;
			this.factory = factory;
		}

		protected abstract float AccelerateValue { get; }

		/// <summary>
		/// Null when nothing should appear this time.
		/// </summary>
		public abstract ResourcePack GenerateResourcePack();

		public float GenerateTimeToAppear()
		{
			return Random.Range(baseData.minTime, baseData.maxTime) * AccelerateValue;
		}

		public class Base
		{
			public readonly float minTime;
			public readonly float maxTime;
			/// <summary>
			/// Seconds of extraction one item is worth.
			/// </summary>
			public readonly float resourceTime;
			/// <summary>
			/// Weights of offsets above the highest licensed resource, as rewards use them.
			/// </summary>
			public readonly IDictionary<int, float> resourceProbabilities;

			public Base(JSONNode node)
			{
				minTime = node["min_time"].AsFloat;
				maxTime = node["max_time"].AsFloat;
				resourceTime = node["resource_time"].AsFloat;
				resourceProbabilities = node["resource_probs"].ToProbabilityDictionary();
			}
		}
	}
}
