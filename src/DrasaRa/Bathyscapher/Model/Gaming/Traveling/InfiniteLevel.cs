/*
 * Models a level with no end. It always reports zero work left and is never completed, so all work
 * passed to it is added to a running meters counter and none is handed back. The counter is saved
 * under its own key. When a save is read back, the presence of that key is what marks the level as
 * infinite.
 */
using UnityEngine;

using SimpleJSON;

using TorroLor;

using TorroLor.Utils.Collections;

using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Saving;

namespace DrasaRa.Bathyscapher.Model.Gaming.Traveling
{
    public class InfiniteLevel : Level
    {
        private const string metersMovedKey = "inf_meters_moved";

        internal InfiniteLevel(Level level) : base(level.BaseData) { MetersMoved = 0d; }

        internal InfiniteLevel(Level.Base baseData, double metersMoved) : base(baseData) { MetersMoved = metersMoved; }

        internal InfiniteLevel(Level.Base baseData, JSONNode saveState) : base(baseData) { MetersMoved = saveState[metersMovedKey].AsDouble; }

        public override float WorkLeft { get { return 0f; } }

        public override bool IsCompleted { get { return false; } }

        public double MetersMoved { get; private set; }

        internal static bool IsInfiniteSave(JSONNode saveState)
        {
            if (saveState == null)
                return false;

            return saveState[metersMovedKey].Tag != JSONNodeType.None;
        }

        protected override void FillJSON(JSONObject json)
        {
            base.FillJSON(json);

            json[metersMovedKey] = MetersMoved;
        }

        protected override float ProcessWork(float work)
        {
            MetersMoved += work;
            // Returning zero work means Level.ProcessMeters reports no leftover time, so a
            // movement tick ends on this level instead of moving to another.
            return 0f;
        }
    }
}
