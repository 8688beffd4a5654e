/*
 * Rolls the concrete contents of one chest from configured ranges and the current game state. The
 * constructor fills the parts in a fixed order: hard currency, soft currency, resource pack, keys,
 * detail, then the teleport-or-effect bonus. The Has... properties report which parts are present.
 * The order matters because the detail step may overwrite the soft currency with a cashback.
 * Teleport and effect parameters are read straight from the configuration, while the other parts
 * are stored as rolled values. The nested Base class parses the configuration from JSON.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Common;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;

namespace DrasaRa.Bathyscapher.Model.Gaming.Chests
{
	public class ChestReward
	{
		/// <summary>
		/// Only CalculateTeleportAndEffect sets these two flags, and at most one of them becomes
		/// true.
		/// </summary>
		private bool teleportIsActive;
		private bool effectIsActive;

		public readonly Base baseData;

        public ChestReward(Base baseData, IGamingState gamingState, Journey journey, BathyscapheModule module, ResourceFactory factory, float goldAddValue)
		{
			this.baseData = baseData;
			this.CalculateHardCurrency(baseData.hardCurrencyMin, baseData.hardCurrencyMax);
			this.CalculateSoftCurrency(baseData.softCurrencyTime, gamingState, goldAddValue);
			this.ResourcePack = (ResourceUtils.CalculateResourcePack(
				baseData.resourceTime, baseData.resourceProbabilities, 
				module.Bathyscaphe, journey.LevelProcessor.ResourceProcessor, 
				module.ResourceStorage, factory));
			this.CalculateKeys(baseData.keysMin, baseData.keysMax);
			this.CalculateDetail(baseData.detailIsPresent, baseData.detailCashback, module.Bathyscaphe);
			this.CalculateTeleportAndEffect(gamingState, journey);
		}
        
        public CurrencyAmount HardCurrency { get; private set; }
        public CurrencyAmount SoftCurrency { get; private set; }
        public ResourcePack ResourcePack { get; private set; }
		public int Keys { get; private set; }
		public int DetailId { get; private set; }

		/// <summary>
		/// These values come from the configuration whether or not the teleport was won, so check
		/// HasTeleportReward before using them.
		/// </summary>
		public float TeleportSeconds { get { return this.baseData.teleportSeconds; } }
		public int TeleportRewardCount { get { return this.baseData.teleportRewardCount; } }
		public float TeleportRewardBetweenTime { get { return this.baseData.teleportRewardBetweenTime; } }

		public bool HasSoftCurrencyReward { get { return this.SoftCurrency > CurrencyAmount.zero; } }
		public bool HasResourceReward { get { return this.ResourcePack != null; } }
		public bool HasKeysReward { get { return this.Keys > 0; } }
		/// <summary>
		/// A detail id of zero or below means no detail was chosen, which is also the case when the
		/// cashback branch ran.
		/// </summary>
		public bool HasDetailReward { get { return this.DetailId > 0; } }
		public bool HasTeleportReward { get { return this.teleportIsActive; } }
		public bool HasEffectReward { get { return this.effectIsActive; } }
		public bool HasHardCurrencyReward { get { return this.HardCurrency > CurrencyAmount.zero; } }

		public int EffectId { get { return this.baseData.effectId; } }
		public float EffectPower { get { return this.baseData.effectPower; } }
		public float EffectTime { get { return this.baseData.effectTime; } }
		public NotificationSpace EffectSpace { get { return this.baseData.effectSpace; } }

		private void CalculateTeleportAndEffect(IGamingState gamingState, Journey journey)
		{
			// Three conditions apply: a teleport must be configured with a time above zero, the
			// journey must have reached the start kilometer, and the session must have lasted the
			// inactive time. Otherwise both flags stay false.
			if (this.TeleportSeconds > 0 &&
				journey.Kilometers >= this.baseData.teleportOrEffectKilometerOfStart &&
				gamingState.TotalSessionTime >= this.baseData.teleportOrEffectInactiveTime)
			{
				// Each teleport already taken today weakens the teleport weight. For example,
				// teleportProb 0.6 with two daily teleports gives 0.6 / 3 = 0.2, weighed against
				// effectProb.
				float[] probs = new float[] {this.baseData.teleportProb / (journey.ChestsProcessor.TeleportDailyCount + 1), this.baseData.effectProb};
				// Index 0 activates the teleport and index 1 the effect; any other result leaves
				// both off.
				var index = RandomUtils.GetRandomIndexFromProbabilityArray(probs);
				this.teleportIsActive = index == 0;
				this.effectIsActive = index == 1;
			}
		}

		private void CalculateSoftCurrency(float softCurrencyTime, IGamingState gamingState, float goldAddValue)
		{
			// A time of zero or less leaves SoftCurrency at its default.
			if (softCurrencyTime <= 0) return;

			CurrencyAmount currencyPerSecond = gamingState.Journey.SoftCurrencyPerSecond;

			// Per-second income times the configured time, raised by the goldAddValue fraction,
			// then scaled by the module's coefficient. For example, 10 per second for 30 seconds
			// gives 300, a goldAddValue of 0.5 adds 150, and a coefficient of 2 makes 900 before
			// flooring.
			CurrencyAmount reward = currencyPerSecond * softCurrencyTime;
			reward += reward * goldAddValue;
			reward *= gamingState.BathyscapheModule.CoefficientOfReward;
			
			this.SoftCurrency = reward.Floor();
		}

		private void CalculateHardCurrency(int hardCurrencyMin, int hardCurrencyMax)
		{
			// Negative bounds are clamped to zero. Adding one to the maximum makes it inclusive,
			// so min 2 and max 5 can give 2, 3, 4 or 5.
			hardCurrencyMin = Math.Max(hardCurrencyMin, 0);
			hardCurrencyMax = Math.Max(hardCurrencyMax, 0);

			if (hardCurrencyMin == hardCurrencyMax)
			{
				this.HardCurrency = hardCurrencyMin;
			}
			else 
			{
				this.HardCurrency = UnityEngine.Random.Range(hardCurrencyMin, hardCurrencyMax + 1);
			}
		}

		private void CalculateKeys(int keysMin, int keysMax)
		{
			// Keys follow the same rules as hard currency: clamped to zero and inclusive of the
			// maximum.
			keysMin = Math.Max(keysMin, 0);
			keysMax = Math.Max(keysMax, 0);
			
			if (keysMin == keysMax)
			{
				this.Keys = keysMin;
			}
			else 
			{
				this.Keys = UnityEngine.Random.Range(keysMin, keysMax + 1);
			}
		}

		private void CalculateDetail(bool detailIsPresent, float cashback, Bathyscaphe bathyscaphe)
		{
			if (!detailIsPresent) return;

			List<Detail> minLevelDetails = new List<Detail>();
			var details = bathyscaphe.AllDetails;
			int minLevel = 0;
			// The loop starts at index 1, so the first entry of AllDetails is never a candidate.
			for (int i = 1; i < details.Count; i++)
			{
				Detail detail = details[i];
				if (bathyscaphe.IsOldDetail(detail)) continue;
				if (bathyscaphe.IsDetailCrafted(detail)) continue;
				if (bathyscaphe.IsDetailInstalled(detail)) continue;
				// A minLevel of 0 means no candidate has been found yet. A lower level restarts
				// the list and an equal level joins it. For example, levels 3, 2, 2 and 4 leave
				// the two level-2 details.
				if (minLevel == 0 || detail.Level < minLevel)
				{
					minLevelDetails.Clear();
					minLevelDetails.Add(detail);
					minLevel = detail.Level;
				}
				else if (detail.Level == minLevel)
				{
					minLevelDetails.Add(detail);
				}
			}

			if (minLevelDetails.Count > 0)
			{
				int index = UnityEngine.Random.Range(0, minLevelDetails.Count);
				var detail = minLevelDetails[index];
				this.DetailId = detail.Id;
			}
			else 
			{
				// When every detail is old, crafted or installed, a random installed detail gives
				// a cashback instead. For example, an unlock price of 1000 with cashback 0.25
				// yields 250 soft currency, which replaces the amount rolled earlier.
				int index = UnityEngine.Random.Range(0, bathyscaphe.InstalledDetails.Count);
				Detail detail = bathyscaphe.InstalledDetails[index];
				this.SoftCurrency = detail.baseData.unlockSoftPrice * cashback;
			}
		}

        public class Base
		{
			public readonly float softCurrencyTime;

			public readonly float resourceTime;
			public readonly int keysMin;
			public readonly int keysMax;
			public readonly IDictionary<int, float> resourceProbabilities;

			public readonly int hardCurrencyMin;
			public readonly int hardCurrencyMax;

			public readonly long teleportOrEffectInactiveTime;
			public readonly long teleportOrEffectKilometerOfStart;
			public readonly float teleportProb;
			public readonly float effectProb;
			public readonly float teleportSeconds;
            public readonly int teleportRewardCount;
            public readonly float teleportRewardBetweenTime;
			public readonly int effectId;
			public readonly float effectPower;
			public readonly float effectTime;
			public readonly NotificationSpace effectSpace;

			public readonly bool detailIsPresent;
			public readonly float detailCashback;

            public Base(JSONNode json)
            {
				this.softCurrencyTime = json["soft_currency_time"].AsFloat;
				this.resourceTime = json["resource_time"].AsFloat;
				this.keysMin = json["keys_min"].AsInt;
				this.keysMax = json["keys_max"].AsInt;
				this.hardCurrencyMin = json["hard_currency_min"].AsInt;
				this.hardCurrencyMax = json["hard_currency_max"].AsInt;

                // The teleport_or_effect block is optional. Without it every teleport and effect
                // field stays zero, so TeleportSeconds is 0 and neither bonus can ever activate.
                JSONNode teleport = json["teleport_or_effect"];
                if (teleport.Tag == JSONNodeType.Object)
                {
                    this.teleportOrEffectInactiveTime = teleport["inactive_time"].AsLong;
                    this.teleportOrEffectKilometerOfStart = teleport["kilometer_of_start"].AsLong;
                    this.teleportProb = teleport["teleport_prob"].AsFloat;
					this.effectProb = teleport["effect_prob"].AsFloat;

					JSONNode teleportReward = teleport["teleport"];
					if (teleportReward.Tag == JSONNodeType.Object)
					{
						this.teleportSeconds = teleportReward["time"].AsFloat;
						this.teleportRewardCount = teleportReward["reward_count"].AsInt;
						this.teleportRewardBetweenTime = teleportReward["reward_time"].AsFloat;
					}

					JSONNode effect = teleport["effect"];
					if (effect.Tag == JSONNodeType.Object)
					{
                    	this.effectId = effect["effect_id"].AsInt;
						// Effect power is read from the effect object's soft_currency_time key.
						this.effectPower = effect["soft_currency_time"].AsFloat;
						this.effectTime = effect["effect_time"].AsFloat;
						// The integer in eff_notify is cast directly to NotificationSpace.
						this.effectSpace = (NotificationSpace)effect["eff_notify"].AsInt;
					}
                }

                // resource_probs becomes the id-to-probability map that the constructor passes to
                // ResourceUtils.CalculateResourcePack.
                this.resourceProbabilities = json["resource_probs"].ToProbabilityDictionary();

				this.detailIsPresent = json["detail_is_present"].AsBool;
				this.detailCashback = json["detail_cashback"].AsFloat;
            }

        }

    } // class ChestReward
}
