/*
 * Represents a level completed by spending a fixed amount of work, tracking the remaining work and
 * saving it to JSON under its own key.
 */
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.Traveling
{
    public sealed class StandartLevel: Level
    {
        #region Fields

        private const string workLeftKey = "sta_workLeft";

        private float workLeft;

        #endregion


        #region Properties

        public override float WorkLeft { get { return workLeft; } }

        public override bool IsCompleted { get { return WorkLeft <= 0; } }

        #endregion


        #region .ctor

        internal StandartLevel(Base baseData): base(baseData) {
            workLeft = baseData.work;
        }

        internal StandartLevel(Base baseData, float workLeft) : base(baseData) {
            this.workLeft = workLeft;
        }

        /// <summary>
        /// Restores the remaining work from the value FillJSON wrote.
        /// </summary>
        internal StandartLevel(Base baseData, JSONNode saveState) : base(baseData) {
            this.workLeft = saveState[workLeftKey].AsFloat;
        }

        #endregion

        #region Methods

        protected override void FillJSON(JSONObject json) {
            base.FillJSON(json);

            json[workLeftKey] = WorkLeft;
        }

        /// <summary>
        /// Subtracts the given work and returns the excess that was not needed. For example, with
        /// 10 left, work 4 leaves 6 and returns 0, while work 15 leaves 0 and returns 5.
        /// </summary>
        protected override float ProcessWork(float work)
        {
            if (workLeft >= work) {
                workLeft -= work;
                return 0;
            } else {
                float delta = work - workLeft;
                workLeft = 0;
                return delta;
            }
        }

        #endregion
    }
}
