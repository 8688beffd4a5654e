/*
 * Holds the wheel's data: the configuration, the ad cooldown, the full and active outcome lists,
 * the position in the scripted outcome list and the current outcome. ToJSON saves only the
 * cooldown and the scripted index; the outcomes' disabled flags are not saved.
 */
using System.Collections;
using System.Collections.Generic;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.LuckyWheel;
using DrasaRa.Bathyscapher.Model.Saving;
using SimpleJSON;
using UnityEngine;
using TorroLor.Chronometer;

namespace DrasaRa.Bathyscapher.Model.LuckyWheel
{
    public class LuckyWheelState
    {
        private const string luckyWheelAdsTimeKey = "ads_tm";
        private const string firstOutcomesIndexKey = "frst_otcm_indx";

        public LuckyWheelManager.Base data;
        public float timeToAdvertiseSpin;
        
        public List<LuckyWheelOutcome> baseOutcomes = new List<LuckyWheelOutcome>();
        public List<LuckyWheelOutcome> outcomes = new List<LuckyWheelOutcome>();
        public int firstOutcomesCount;
        /// <summary>
        /// 1-based position in data.firstOutcomes. A value of firstOutcomesCount + 1 means the
        /// script is used up.
        /// </summary>
        public int firstOutcomesIndex = 1;
        private LuckyWheelOutcome currentOutcome;
        public LuckyWheelState(GameConfiguration configuration, JSONNode saveData)
        {
            data = configuration.data.luckyWheelManager;
            var outcomesContainer = configuration.collections.luckyWheelOutcomes;
            baseOutcomes.AddRange(outcomesContainer);
            // Sorted using LuckyWheelOutcome's own comparison; FilterOutcomes copies outcomes in
            // this order.
            baseOutcomes.Sort();
            
            firstOutcomesCount = this.data.firstOutcomes.Length;
            // A missing or empty save node starts the ad cooldown at firstTimeAds and the script
            // at its first entry.
            if (saveData == null || saveData.Tag == JSONNodeType.None)
            {
                timeToAdvertiseSpin = this.data.firstTimeAds;
                firstOutcomesIndex = 1;
            }
            else
            {
                InitializeFromSave(saveData);
            }
        }

        public IList<LuckyWheelOutcome> Outcomes => outcomes;

        public bool IsAdvertisementSpinReady => timeToAdvertiseSpin <= 0;
        public int FirstOutcomesIndex => firstOutcomesIndex;

        public LuckyWheelOutcome CurrentOutcome
        {
            get { return currentOutcome; }
            set { currentOutcome = value; }
        }

        public bool IsLastOutcome => GetDisabledOutcomesCount() == Outcomes.Count;
   
        /// <summary>
        /// Return actual spin price
        /// </summary>
        public CurrencyAmount GetSpinPrice()
        {
            // The index is clamped to the last price. For example, with 3 prices and 5 disabled
            // outcomes, index 2 is used. An empty price array gives index -1, which throws.
            var index = GetDisabledOutcomesCount();
            index = Mathf.Min(index, data.spinHardCurrencyPrices.Length - 1);
            return data.spinHardCurrencyPrices[index];
        }

        public void NewAdvertiseSpinTime()
        {
            var timeNow = TimeModule.ActualTime;
            // Restarts the countdown at timeInterval, in the same units as the dt subtracted by
            // Tick.
            timeToAdvertiseSpin = data.timeInterval;
        }

        #region IEncodable implementation
        
        public JSONNode ToJSON()
        {
            return new JSONObject
            {
                 {luckyWheelAdsTimeKey, timeToAdvertiseSpin}
                ,{firstOutcomesIndexKey, firstOutcomesIndex}
            };
        }
       
        /// <returns> return total amount of disabled outcomes</returns>
        public int GetDisabledOutcomesCount()
        {
            int count = 0;
            for (int i = 0; i < Outcomes.Count; i++)
            {
                if (Outcomes[i].disabled)
                    count++;
            }

            return count;
        }
        #endregion

        private void InitializeFromSave(JSONNode saveData)
        {
            timeToAdvertiseSpin = saveData[luckyWheelAdsTimeKey].AsFloat;
            firstOutcomesIndex = saveData[firstOutcomesIndexKey].AsInt;
            // A saved index of 0, which is also what AsInt gives for an absent key, is treated as
            // a finished script. For example, with 3 scripted outcomes it becomes 4.
            if (firstOutcomesIndex == 0)
                firstOutcomesIndex = firstOutcomesCount + 1;
        }
    }
}
