/*
 * Creates reward boxes and pays out their rewards. GenerateBox rolls hit points from the
 * configured range and picks a reward template weighted by its probability. It calls Copy on that
 * template, has the result generate its amount from the gaming state, and publishes the new box on
 * OnBoxAppear. OpenBox later credits a generated reward to the shop provider, the bathyscaphe's
 * resource storage or the effect processor, depending on the reward's type. It then logs the
 * reward to analytics and publishes it on OnRewardTaken. The nested Base class reads the
 * configuration from JSON once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UniRx;
using UnityEngine;

using TorroLor.Utils.Collections;

using DrasaRa.Common;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Chests;

namespace DrasaRa.Bathyscapher.Model.Gaming.Boxes
{
	public class BoxProcessor
	{
		#region Public

		public BoxProcessor(BoxProcessor.Base baseData, IGamingState gamingState, IProvidersRepository repository)
		{
			this.baseData = baseData;
			this.gamingState = gamingState;
			this.repository = repository;
		}

		public IObservable<Box> OnBoxAppear { get { return this.onBoxAppear; } }

		public IObservable<OceanReward> OnRewardTaken { get { return this.onRewardTaken; } }

		public void OpenBox(OceanReward oceanReward)
		{
			// An ungenerated reward stops here, so nothing is paid and no OnRewardTaken event is
			// sent. TakeReward repeats the check, but only this early return also holds back the
			// event.
			if (oceanReward.reward.IsRewardGenerated == false) return;

			this.TakeReward(oceanReward.reward);

			this.onRewardTaken.OnNext(oceanReward);
		}

		public void GenerateBox()
		{
			// The integer overload of UnityEngine.Random.Range excludes its maximum. For example,
			// min 3 and max 6 gives 3, 4 or 5 hit points, and equal bounds return that value.
			int hp = UnityEngine.Random.Range(this.baseData.minLivesCount, this.baseData.maxLivesCount);

			// Each template's probability is passed to GetRandomItem as its weight. Generation
			// then runs on the instance returned by Copy.
			Reward reward = this.baseData.rewards.GetRandomItem(item => item.probability).Copy();

			this.CalculateReward(reward);

			Box box = new Box(hp, reward);

			this.onBoxAppear.OnNext(box);
		}

		#endregion

		#region Private

		/// <summary>
		/// Only Soft, Hard, Keys and Resource rewards have a generation step here. Any other type,
		/// Effect included, is left as it is.
		/// </summary>
		private void CalculateReward(Reward reward)
		{
			switch (reward.type)
			{
				case RewardType.Soft:
					(reward as SoftCurrencyReward).GenerateReward(this.gamingState);
					break;
				case RewardType.Hard:
					(reward as HardCurrencyReward).GenerateReward();
					break;
				case RewardType.Keys:
					(reward as KeysReward).GenerateReward();
					break;
				case RewardType.Resource:
					(reward as ResourceReward).GenerateReward(this.gamingState.Journey, this.gamingState.BathyscapheModule, this.gamingState.ResourceFactory);
					break;
			}
		}

		private void TakeReward(Reward reward)
		{
			if (reward == null || reward.IsRewardGenerated == false) return;

			// Analytics runs before the type switch. A reward whose type matches no case is still
			// reported even though nothing is credited.
			Analytics.AnalyticsManager.Instance.Booster(
				reward, 
				Analytics.AnalyticsManager.BoosterType.Box
			);

			switch (reward.type)
			{
				case RewardType.Soft:
					this.TakeSoftReward(reward as SoftCurrencyReward);
					break;
				case RewardType.Hard:
					this.TakeHardReward(reward as HardCurrencyReward);
					break;
				case RewardType.Keys:
					this.TakeKeysReward(reward as KeysReward);
					break;
				case RewardType.Resource:
					this.TakeResourceReward(reward as ResourceReward);
					break;
				case RewardType.Effect:
					this.TakeEffectReward(reward as EffectReward);
					break;
				default:
					break;
			}
		}

		private void TakeSoftReward(SoftCurrencyReward reward)
		{
			if (reward == null) return;

			this.repository.ShopingProvider.AddSoftCurrency(reward.Reward);
		}

		private void TakeHardReward(HardCurrencyReward reward)
		{
			if (reward == null) return;

			this.repository.ShopingProvider.AddHardCurrency(reward.Reward);
		}

		private void TakeKeysReward(KeysReward reward)
		{
			if (reward == null) return;

			this.repository.ShopingProvider.AddChestKey(reward.Reward);
		}

		/// <summary>
		/// Resource packs go into the bathyscaphe module's storage, not through the shop provider.
		/// </summary>
		private void TakeResourceReward(ResourceReward reward)
		{
			if (reward == null) return;

			this.gamingState.BathyscapheModule.ResourceStorage.AddResourcePack(reward.resourcePack);
		}

		private void TakeEffectReward(EffectReward reward)
		{
			if (reward == null) return;

			this.gamingState.EffectProcessor.CreateEffect(reward.effectId, reward.power, reward.time,
					reward.space);
		}

		#endregion

		#region Classes

		/// <summary>
		/// Box configuration: the hit point range and the reward templates that GenerateBox draws
		/// from.
		/// </summary>
		public class Base
		{
			public readonly int minLivesCount;

			public readonly int maxLivesCount;

			public readonly IList<Reward> rewards;

			public Base(JSONNode json)
			{
				this.minLivesCount = json["min_lives_count"].AsInt;

				this.maxLivesCount = json["max_lives_count"].AsInt;

				JSONArray rewards = json["rewards"].AsArray;

				List<Reward> rw = new List<Reward>();

				for (int i = 0; i < rewards.Count; i++)
				{
					Reward reward = Reward.FromJSON(rewards[i]);
					// Entries that Reward.FromJSON turns into null are skipped. The template list
					// can therefore be shorter than the JSON array.
					if (reward == null) continue;

					rw.Add(reward);
				}

				this.rewards = rw.ToImmutable();
			}

		} // class Base
		#endregion

		#region Fields

		private Base baseData;

		private IGamingState gamingState;

		private IProvidersRepository repository;

		/// <summary>
		/// UniRx Subjects push each OnNext to current subscribers only. A subscriber added later
		/// does not receive boxes or rewards sent before it subscribed.
		/// </summary>
		private Subject<Box> onBoxAppear = new Subject<Box>();
		private Subject<OceanReward> onRewardTaken = new Subject<OceanReward>();

		#endregion

	} // class BoxProcessor

}
