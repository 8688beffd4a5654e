/*
 * Quest task that completes the first time the lucky wheel manager reports the start of a spin,
 * then calls RxUtils.SafeUnsubscribe on its subscription. It saves nothing beyond the base id and
 * type.
 */
using System;
using SimpleJSON;
using UniRx;

namespace DrasaRa.Bathyscapher.Model.Gaming.Quests
{
    public sealed class ScrollLuckyWheelTask : Task
    {
        #region Constructors
        public ScrollLuckyWheelTask(JSONNode json) : base(json)
        {
        }

        public ScrollLuckyWheelTask(Task task) : base(task)
        {
        }
        #endregion

        #region Task
        public override void StartTask(IGamingState gamingState)
        {
            gamingState.LuckyWheelManager.OnStartSpin.Subscribe(_ => { OnStartSpin(); }).AddTo(subscription);
        }
        #endregion

        #region Support methods
        private void OnStartSpin()
        {
            Completed = true;
            RxUtils.SafeUnsubscribe(ref subscription);
        }
        #endregion
    }
}
