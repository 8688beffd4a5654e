using TorroLor;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming
{
    /// <summary>
    /// Модель данных для телепортации.
    /// </summary>
    public class TeleportData 
    {
        /// <summary>
        /// Время телепортации.
        /// </summary>
        public readonly float time;

        /// <summary>
        /// Стоимость телепортации.
        /// </summary>
        public readonly CurrencyAmount cost;

        /// <summary>
        /// Количество ревордов во время телепортации.
        /// </summary>
        public readonly int rewardCount;

        /// <summary>
        /// Время между получением ревордов.
        /// </summary>
        public readonly float betweenRewardTime;

        /// <summary>
        /// Конструктор модели данных для телепортации.
        /// </summary>
        /// <param name="node">Строка данных с JSON</param>
        public TeleportData(JSONNode node)
        {
            this.time = node["time"].AsFloat;
            // The cost goes through PDouble into CurrencyAmount, like other prices.
            this.cost = (CurrencyAmount)new PDouble(node["cost"].AsDouble);
            this.rewardCount = node["reward_count"].AsInt;
            this.betweenRewardTime = node["reward_time"].AsFloat;
        }

        /// <summary>
        /// For teleports built in code; rewards default to none. IsFree compares the cost to zero
        /// exactly.
        /// </summary>
        public TeleportData(float time, CurrencyAmount cost, int rewardCount = 0, float betweenRewardTime = 0f)
        {
            this.time = time;
            this.cost = cost;
            this.rewardCount = rewardCount;
            this.betweenRewardTime = betweenRewardTime;
        }


        /// <summary>
        /// Говорит о том, что телепортация бесплатна.
        /// </summary>
        /// <value><c>true</c> если телепортация бесплатна, иначе <c>false</c></value>
        public bool IsFree => cost == CurrencyAmount.zero;
    }
}
