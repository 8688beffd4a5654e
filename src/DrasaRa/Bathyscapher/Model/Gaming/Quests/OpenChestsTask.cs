/*
 * Quest task that counts chest openings reported by the journey's ChestsProcessor and completes
 * once the count reaches the configured total. Only the count is saved, while total comes from the
 * definition JSON or from the template copied by CloneTask.
 */
using System;
using TorroLor;
using SimpleJSON;
using UniRx;

namespace DrasaRa.Bathyscapher.Model.Gaming.Quests
{
    public sealed class OpenChestsTask : Task
    {
        #region Fields
        private const string totalKey = "total";
        private const string amountKey = "amount";

        private PInt total;
        private PInt amount = 0;
        #endregion

        #region Constructors
        public OpenChestsTask(JSONNode json) : base(json)
        {
            JSONNode data = json[dataKey];
            total = data[totalKey].AsInt;
        }

        public OpenChestsTask(Task task) : base(task)
        {
            total = ((OpenChestsTask)task).total;
        }
        #endregion

        #region Properties
        public int Amount
        {
            get { return amount; }
        }

        public int Total
        {
            get { return total; }
        }

        public override float Percent
        {
            // Progress fraction, so 3 opened of 5 gives 0.6.
            get { return (float)amount / total; }
        }
        #endregion

        #region Sertialization
        protected override JSONNode ToJSONData()
        {
            // amount is written as a string and parsed back with PInt.Parse in ReadSave.
            return new JSONObject { [amountKey] = amount.ToString() };
        }

        public override void ReadSave(JSONNode saveData)
        {
            amount = PInt.Parse(saveData[amountKey].Value);
        }
        #endregion

        #region Task
        public override void StartTask(IGamingState gamingState)
        {
            gamingState.Journey.ChestsProcessor.OnChestOpen.Subscribe(_ => { OnChestOpen(); }).AddTo(subscription);
        }
        #endregion

        #region Support methods
        private void OnChestOpen()
        {
            amount++;
            // Reaching or passing total completes the task, and any smaller count only pushes an
            // OnUpdate notification.
            if (total <= amount)
            {
                Completed = true;
                RxUtils.SafeUnsubscribe(ref subscription);
            }
            else
            {
                onUpdate.OnNext(null);
            }
        }
        #endregion
    }
}
