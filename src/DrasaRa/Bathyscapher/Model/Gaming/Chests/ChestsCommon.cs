/*
 * Holds the settings shared by all chests, read once from JSON: appearance and disappearance
 * timing, key counts and price, hard-mode switches and the daily present count. The hard-mode
 * probabilities are kept in a private array. HardmodeProbabilities returns the result of Copy on
 * that array at each read.
 */
using UnityEngine;
using SimpleJSON;
using TorroLor;
using TorroLor.Utils.Collections;
using DrasaRa.Bathyscapher.Model.Core.Configuration;

namespace DrasaRa.Bathyscapher.Model.Gaming.Chests
{
    public class ChestsCommon
    {
		public readonly float firstAppearance;
		public readonly float minChestAppearTime;
		public readonly float maxChestAppearTime;
		public readonly float chestDisappearTime;

		public readonly int keyAdsCount;
		public readonly int keyPurchaseCount;
		public readonly CurrencyAmount keyPurchaseHardPrice;

		public readonly bool hardmodeEnabled;
		public readonly int hardmodeKeyCount;
		public float[] HardmodeProbabilities	
		{ 
			get 
			{ 
				return this.harmodeProbabilities.Copy();
			} 
		}

		public readonly int rewardDailyPresentCount;

		#region Private

		private float[] harmodeProbabilities;

		#endregion

        public ChestsCommon(JSONNode json)
        {
			this.firstAppearance = json["first_appearance"].AsFloat;
			this.minChestAppearTime = json["appear_min_time"].AsFloat;
			this.maxChestAppearTime = json["appear_max_time"].AsFloat;
			this.chestDisappearTime = json["disappear_time"].AsFloat;
			this.keyAdsCount = json["key_ads_count"].AsInt;
			this.keyPurchaseCount = json["key_purchase_count"].AsInt;
			// The price is read as a double, wrapped in a PDouble and then cast to CurrencyAmount.
			this.keyPurchaseHardPrice = (CurrencyAmount)(new PDouble(json["key_purchase_hard_price"].AsDouble));
			this.hardmodeEnabled = json["hardmode_enabled"].AsBool;
			this.hardmodeKeyCount = json["hardmode_key_count"].AsInt;

			JSONArray hps = json["hardmode_probs"].AsArray;
			this.harmodeProbabilities = new float[hps.Count];
			for (int i = 0; i < this.harmodeProbabilities.Length; i++)
			{
				// ProbabilisticOpenTactic treats entry i as the chance that i + 1 opened keyholes
				// are enough, and reuses the last entry for higher counts.
				this.harmodeProbabilities[i] = hps[i].AsFloat;
			}

			this.rewardDailyPresentCount = json["reward_daily_presend_count"].AsInt;
		}

    } // class ChestsCommon
}
