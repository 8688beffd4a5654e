/*
 * Summarizes an offline period from start and end values for distance and resources, plus delays
 * for oxygen running out and the storage filling. The summary is offered only when the offline
 * time exceeded MinOfflineTime, and only until Showed is called.
 */
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming
{
    public class OfflineStatistic : IOfflineStatistic
    {
        public const float MinOfflineTime = 900;

        public float timeInOffline;
        public long milesStart, milesEnd;
        public ResourceAmount resourceStart, resourceEnd;
        public float oxygenEndDelta, storageFillDelta;
        public bool checkStorageFill, checkOxygenEnd;

        bool showed;

        public bool HasOfflineInfo => !showed && timeInOffline > MinOfflineTime;
        public long MilesPassed => milesEnd - milesStart;
        public ResourceAmount ResourceCollected => resourceEnd - resourceStart;
        public bool CheckStorageFill => checkStorageFill;
        public bool CheckOxygenEnd => checkOxygenEnd;

        /// <summary>
        /// A non-positive delta yields 0; otherwise the time is offline time minus delta, e.g. 3600
        /// offline with delta 1000 gives 2600.
        /// </summary>
        public float OxygenEndTime => oxygenEndDelta > 0 ? timeInOffline - oxygenEndDelta : 0;
        public float StorageFillTime => storageFillDelta > 0 ? timeInOffline - storageFillDelta : 0;

        public void Showed()
        {
            showed = true;
        }
    }
}
