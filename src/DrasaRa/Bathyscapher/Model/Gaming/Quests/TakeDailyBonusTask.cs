/*
 * Quest task that completes when the daily bonus manager reports a taken bonus. It reaches that
 * manager through GameController.Instance's shopping state rather than the passed gaming state,
 * and it saves no data of its own.
 */
using System;
using DrasaRa.Bathyscapher.Model.Core;
using SimpleJSON;
using UniRx;

namespace DrasaRa.Bathyscapher.Model.Gaming.Quests
{
    public sealed class TakeDailyBonusTask : Task
    {
        #region Constructors
        public TakeDailyBonusTask(JSONNode json) : base(json)
        {
        }

        public TakeDailyBonusTask(Task task) : base(task)
        {
        }
        #endregion

        #region Task
        public override void StartTask(IGamingState gamingState)
        {
            GameController.Instance.ShopingManager.State.DailyBonusManager.OnTakeDailyBonus.Subscribe(_ => { OnTakeDailyBonus(); });
        }
        #endregion

        #region Support methods
        private void OnTakeDailyBonus()
        {
            Completed = true;
            RxUtils.SafeUnsubscribe(ref subscription);
        }
        #endregion
    }
}
