/*
 * Quest task that completes when the bathyscaphe's accelerator starts working while full.
 * Installing a new bathyscaphe replaces the accelerator, so a separate subscription to installs
 * moves the accelerator listener onto the new one.
 */
using System;
using DrasaRa.Bathyscapher.Model.Gaming.Boosting;
using SimpleJSON;
using UniRx;

namespace DrasaRa.Bathyscapher.Model.Gaming.Quests
{
    public sealed class UseBoosterTask : Task
    {
        #region Fields
        private Accelerator accelerator;
        /// <summary>
        /// Held apart from subscription so it survives the reset in OnBathyscapheInstalled and is
        /// released only on completion.
        /// </summary>
        private System.IDisposable bathyscapheSub;
        #endregion

        #region Constructors
        public UseBoosterTask(JSONNode json) : base(json)
        {
        }

        public UseBoosterTask(Task task) : base(task)
        {
        }
        #endregion

        #region Task
        public override void StartTask(IGamingState state)
        {
            bathyscapheSub = state.BathyscapheModule.OnBathyscapheInstalled.Subscribe(OnBathyscapheInstalled);
            accelerator = state.BathyscapheModule.Bathyscaphe.Accelerator;
            accelerator.OnStartWork.Subscribe(_ => { OnStartWork(); }).AddTo(subscription);
        }
        #endregion

        #region Support methods
        private void OnStartWork()
        {
            // Starting the accelerator while it is not full does not count.
            if (accelerator.IsFull)
            {
                Completed = true;
                RxUtils.SafeUnsubscribe(ref subscription);
                RxUtils.SafeUnsubscribe(ref bathyscapheSub);
            }
        }

        private void OnBathyscapheInstalled(Bathyscaphe bathyscaphe)
        {
            accelerator = bathyscaphe.Accelerator;
            // The old accelerator's listener is dropped, and a fresh container is created for the
            // new one.
            RxUtils.SafeUnsubscribe(ref subscription);
            subscription = new CompositeDisposable();
            accelerator.OnStartWork.Subscribe(_ => { OnStartWork(); }).AddTo(subscription);
        }
        #endregion
    }
}
