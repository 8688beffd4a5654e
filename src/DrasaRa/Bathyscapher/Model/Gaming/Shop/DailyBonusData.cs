using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.Shop
{
    /// <summary>
    /// Модель данных для ежедневного бонуса.
    /// </summary>
    public class DailyBonusData
    {
        /// <summary>
        /// Контейнер наград по дням.
        /// </summary>
        public readonly int[] reward;

        /// <summary>
        /// Время между бонусами.
        /// </summary>
        public readonly long timeBetweenBonuses;

        /// <summary>
        /// Rewards keep the order of the "reward" array, one entry per day index.
        /// timeBetweenBonuses is read as a long with no unit conversion.
        /// </summary>
        public DailyBonusData(JSONNode node)
        {
            var nodeRewards = node["reward"].AsArray;
            reward = new int[nodeRewards.Count];

            for (int i = 0; i < reward.Length; i++)
            {
                reward[i] = nodeRewards[i].AsInt;
            }

            timeBetweenBonuses = node["time_between_bonuses"].AsLong;
        }
    }
}
