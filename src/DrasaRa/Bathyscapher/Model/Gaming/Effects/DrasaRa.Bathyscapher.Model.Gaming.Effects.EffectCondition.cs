/*
 * Tracks how long an effect stays active. A condition is either constant and never counts down, or
 * timed, with a remaining time that Tick lowers and clamps to zero. It is built from saved JSON or
 * from a work time, and written back through IEncodable.
 */
using TorroLor;

using DrasaRa.Bathyscapher.Model.Saving;

using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.Effects {
    /// <summary>
    /// Defines certain conditions for effect.
    /// </summary>
    public class EffectCondition : IEncodable {
        public const float constantTimeEps = 0.001f;

        private const string constantKey = "cnstnt";
        private const string startTimeKey = "strt_tm";
        private const string timeLeftKey = "tm_lft";

        public readonly bool isConstant;
        public readonly float startTime;
        private PFloat timeLeft;

        public EffectCondition(JSONNode json) {
            isConstant = json != null ? json[constantKey].AsBool : false;
            startTime = json != null ? json[startTimeKey].AsFloat : -1f;

            if (json != null) {
                var value = json[timeLeftKey];
                // The remaining time is stored as the PFloat string that ToJSON writes; if that
                // text does not parse, the numeric reading of the same node is used.
                if (!PFloat.TryParse(value.Value, out timeLeft)) {
                    TimeLeft = value.AsFloat;
                }
            } else {
                TimeLeft = -1f;
            }
        }

        public EffectCondition(float workTime = -1f) {
            // A work time at or under 0.001, including the default -1, makes the condition
            // constant, though TimeLeft still keeps the given value.
            isConstant = workTime <= constantTimeEps;
            startTime = workTime;
            TimeLeft = workTime;
        }

        public bool IsActive => isConstant || TimeLeft > 0;

        public float TimeLeft {
            get => timeLeft.Value;
            private set => timeLeft = value;
        }

        JSONNode IEncodable.ToJSON() {
            return new JSONObject {
                [constantKey] = isConstant,
                [startTimeKey] = startTime,
                [timeLeftKey] = timeLeft.ToString()
            };
        }

        public void Tick(float dt) {
            if (isConstant) {
                return;
            }

            TimeLeft -= dt;
            // Example: TimeLeft 0.5 ticked by 0.4995 leaves 0.0005, which is cut to 0, so IsActive
            // turns false.
            if (TimeLeft < constantTimeEps) {
                TimeLeft = 0f;
            }
        }

        /// <summary>
        /// Changes only the remaining time; isConstant stays as it was, so Tick still ignores a
        /// constant condition.
        /// </summary>
        public void ReplaceTime(float time) {
            TimeLeft = time;
        }
    }
}
