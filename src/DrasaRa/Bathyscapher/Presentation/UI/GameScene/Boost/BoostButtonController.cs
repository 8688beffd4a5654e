/*
 * Wires a boost button to the accelerator of the installed bathyscaphe. Clicks ask the accelerator
 * to activate, and each install rebinds the info, fill and work controllers. Only one of the fill
 * and work controllers is active at a time, switched by the accelerator's start-fill and
 * start-work events.
 */
using System;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Boosting;
using TorroLor;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.GameScene.Boost {
    public class BoostButtonController : MonoBehaviour {
        /// <summary>
        /// Busy and Availability are aliases with the same values as Locked and Weak.
        /// </summary>
        public enum State { Undefined, Locked, Weak, Default, Work, Busy = Locked, Availability = Weak }

        [SerializeField]
        private Button button = null;
        
        [SerializeField]
        private BoostFillController fillController = null;
        
        [SerializeField]
        private BoostWorkController workController = null;
        
        [SerializeField]
        private BoostInfoController infoController = null;
        
        
        /// <summary>
        /// Holds the click and install subscriptions for the component's whole life.
        /// </summary>
        private CompositeDisposable commonSubscription = new CompositeDisposable();

        private BathyscapheModule module = null;
        private Accelerator accelerator = null;
        /// <summary>
        /// Replaced on every install so that events from a previous accelerator stop reaching this
        /// component.
        /// </summary>
        private CompositeDisposable acceleratorSubscription = null;

        [Inject]
        private void Inject (IGamingManager gaming) {
            module = gaming.State.BathyscapheModule;
        }

        private void Awake () {
            fillController.enabled = false;
            workController.enabled = false;
            
            button.OnClickAsObservable().Subscribe(ActivateRequested).AddTo(commonSubscription);
            module.OnBathyscapheInstalled.Subscribe(BathyscapheChanged).AddTo(commonSubscription);
            
            // Called once directly so the bathyscaphe already installed at Awake is set up too.
            BathyscapheChanged(module.Bathyscaphe);
        }

        private void OnDestroy () {
            RxUtils.SafeUnsubscribe(ref commonSubscription);
            RxUtils.SafeUnsubscribe(ref acceleratorSubscription);
        }

        public State GetCurrentState () {
            if (accelerator == null) {
                return State.Undefined;
            }

            // Work is checked before Locked, so a working accelerator reports Work whatever its
            // lock state.
            if (accelerator.IsWorking) {
                return State.Work;
            }
            
            if (accelerator.IsLocked) {
                return State.Locked;
            }

            return accelerator.IsInWeakMode ? State.Weak : State.Default;
        }

        private void ActivateRequested (Unit unit) {
            accelerator?.Activate();
        }

        private void BathyscapheChanged (Bathyscaphe bathyscaphe) {
            RxUtils.SafeUnsubscribe(ref acceleratorSubscription);
            accelerator = null;
            
            if (bathyscaphe == null) {
                return;
            }

            accelerator = bathyscaphe.Accelerator;
            
            // With no accelerator, all three controllers are detached and no events are
            // subscribed.
            if (accelerator == null) {
                infoController.Accelerator = null;
                fillController.Accelerator = null;
                workController.Accelerator = null;
                return;
            }

            acceleratorSubscription = new CompositeDisposable();
            accelerator.OnStartFill.Subscribe(SetFillMode).AddTo(acceleratorSubscription);
            accelerator.OnStartWork.Subscribe(SetWorkMode).AddTo(acceleratorSubscription);
            infoController.Accelerator = accelerator;

            // The starting mode follows IsFilling; any other state shows the work controller.
            if (accelerator.IsFilling) {
                SetFillMode();
            }
            else {
                SetWorkMode();
            }
        }

        /// <summary>
        /// The default argument lets this run directly or as a subscriber. The accelerator is
        /// assigned before enabling, and the other controller is disabled before its accelerator is
        /// cleared.
        /// </summary>
        private void SetFillMode (Null _ = null) {
            fillController.Accelerator = accelerator;
            fillController.enabled = true;
            
            workController.enabled = false;
            workController.Accelerator = null;
        }

        private void SetWorkMode (Null _ = null) {
            workController.Accelerator = accelerator;
            workController.enabled = true;
            
            fillController.enabled = false;
            fillController.Accelerator = null;
        }
    }
}
