/*
 * Spawns and opens bubbles that carry timed effect rewards. GenerateBubble picks an effect
 * template weighted by its probability, calls Copy on it and publishes the result on
 * OnBubbleAppear. OpenBubble starts the effect of the reward wrapped in an OceanReward through the
 * gaming state's effect processor. It then publishes the reward on OnRewardTaken and logs it to
 * analytics as a bubble booster. Unlike boxes, bubbles have no generation step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UniRx;
using UnityEngine;

using TorroLor.Utils.Collections;

using DrasaRa.Common;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Chests;
using DrasaRa.Bathyscapher.Model.Gaming.Boxes;

namespace DrasaRa.Bathyscapher.Model.Gaming.Bubbles
{
	public class BubbleProcessor
	{
		#region Public

		public BubbleProcessor(BubbleProcessor.Base baseData, IGamingState gamingState)
		{
			this.baseData = baseData;
			this.gamingState = gamingState;
		}

		public IObservable<EffectReward> OnBubbleAppear { get { return this.onBubbleAppear; } }

		public IObservable<OceanReward> OnRewardTaken { get { return this.onRewardTaken; } }

		public void OpenBubble(OceanReward oceanReward)
		{
			// A null reward fails the is test too, so any reward that is not an EffectReward
			// returns here with no effect, event or analytics.
			if (oceanReward.reward is EffectReward == false) return;

			EffectReward reward = oceanReward.reward as EffectReward;

			this.gamingState.EffectProcessor.CreateEffect(reward.effectId, reward.power, reward.time,
					reward.space);

			// Subscribers are notified before the analytics call runs.
			this.onRewardTaken.OnNext(oceanReward);

			Analytics.AnalyticsManager.Instance.Booster(
				reward, 
				Analytics.AnalyticsManager.BoosterType.Bubble
			);
		}

		public void GenerateBubble()
		{
			EffectReward generatedReward = 
				this.baseData.rewards.GetRandomItem(item => item.probability).Copy() as EffectReward;

			this.onBubbleAppear.OnNext(generatedReward);
		}

		#endregion 

		#region Classes

		public class Base
		{
			public readonly IList<EffectReward> rewards = new List<EffectReward>();

			public Base(JSONNode json)
			{
				JSONArray rewards = json["rewards"].AsArray;

				for (int i = 0; i < rewards.Count; i++)
				{
					// Each JSON array entry becomes one EffectReward template, in array order.
					EffectReward reward = new EffectReward(rewards[i]);
					if (reward == null) continue;

					this.rewards.Add(reward);
				}
			}
		}

		#endregion

		#region Fields

		private Base baseData;

		private IGamingState gamingState;

		private Subject<EffectReward> onBubbleAppear = new Subject<EffectReward>();
		private Subject<OceanReward> onRewardTaken = new Subject<OceanReward>();

		#endregion

	} // class BubbleProcessor

}
