/*
 * Quest task that requires travelling a distance worth a configured time at the bathyscaphe's base
 * speed. On the first start it turns that time into an absolute target on the journey's kilometer
 * counter and saves it, so a restored task keeps its original goal. Each counter change either
 * completes the task or emits an update.
 */
using System;
using TorroLor;
using SimpleJSON;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.Gaming.Quests
{
    public sealed class SwimMilesTask : Task
    {
        #region Fields
        private const string timeKey = "time";
        private const string endMileKey = "end_ml";

        private long time;
        /// <summary>
        /// The value -1 marks a target not yet calculated, and StartTask computes one only then.
        /// ReadSave replaces it with the saved target.
        /// </summary>
        private PLong endMile = -1;
        #endregion

        #region Constructors
        public SwimMilesTask(JSONNode json) : base(json)
        {
            JSONNode data = json[dataKey];
            time = data[timeKey].AsLong;
        }

        public SwimMilesTask(Task task) : base(task)
        {
            time = ((SwimMilesTask)task).time;
        }
        #endregion

        #region Properties
        public long EndMile
        {
            get { return endMile; }
        }
        #endregion

        #region Serialization
        protected override JSONNode ToJSONData()
        {
            return new JSONObject { [endMileKey] = endMile.ToString() };
        }

        public override void ReadSave(JSONNode saveData)
        {
            endMile = PLong.Parse(saveData[endMileKey].Value);
        }
        #endregion

        #region Task
        public override void StartTask(IGamingState gamingState)
        {
            if (endMile == -1)
            {
                endMile = CalulateEndMile(gamingState);
            }
            gamingState.Journey.OnKilometersChanged.Subscribe(OnKilometersChanged).AddTo(subscription);
        }
        #endregion

        #region Support methods
        private void OnKilometersChanged(PLong km)
        {
            if (km >= endMile)
            {
                Completed = true;
                RxUtils.SafeUnsubscribe(ref subscription);
            }
            else
            {
                onUpdate.OnNext(null);
            }
        }

        /// <summary>
        /// Target = current Kilometers plus time × SpeedInSecondOrigin / 1000, rounded up. For time
        /// 60 and speed 25 this gives 1500, then 1.5, then 2, so a journey at 40 ends at 42.
        /// </summary>
        private long CalulateEndMile(IGamingState gamingState)
        {
            double sis = time * gamingState.BathyscapheModule.SpeedInSecondOrigin;
            double m = sis / 1000;
            return gamingState.Journey.Kilometers + Mathf.CeilToInt((float)m);
        }
        #endregion
    }
}
