/*
 * Quest task that completes on the first share event from the quest manager, then calls
 * RxUtils.SafeUnsubscribe on its subscription. It keeps and saves no data beyond the base id and
 * type.
 */
using System;
using SimpleJSON;
using UniRx;

namespace DrasaRa.Bathyscapher.Model.Gaming.Quests
{
    public sealed class ShareBathyscapheTask : Task
    {
        #region Constructors
        public ShareBathyscapheTask(JSONNode json) : base(json)
        {
        }

        public ShareBathyscapheTask(Task task) : base(task)
        {
        }
        #endregion

        #region Task
        public override void StartTask(IGamingState gamingState)
        {
            gamingState.QuestManager.OnShare.Subscribe(_ => { OnShare(); }).AddTo(subscription);
        }
        #endregion

        #region Methods
        private void OnShare()
        {
            Completed = true;
            RxUtils.SafeUnsubscribe(ref subscription);
        }
        #endregion
    }
}
