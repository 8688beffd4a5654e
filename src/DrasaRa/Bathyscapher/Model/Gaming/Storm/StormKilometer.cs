using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.Storm
{
    /// <summary>
    /// Класс для описания одной записи в Json данных шторма для километров.
    /// </summary>
    public struct StormKilometer
    {
        /// <summary> 
        /// Значение километра, когда наступает шторм. 
        /// </summary>
        public readonly long kilometer;
        /// <summary> 
        /// Время в течении которого атмосфера бушует, а аппарат уносит течением. 
        /// </summary>
        public readonly long sessionTime;

        /// <summary>
        /// kilometer must equal the journey value exactly to trigger a storm. A sessionTime of zero
        /// makes the storm use the global session time from StormProcessor.Base.
        /// </summary>
        public StormKilometer(JSONNode json)
        {
            kilometer = json["kilometer"].AsLong;
            sessionTime = json["session_time"].AsLong;
        }
    }
}
