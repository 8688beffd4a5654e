/*
 * Pauses and resumes a detail's active animation in step with the installed bathyscaphe's
 * accelerator. Each time a bathyscaphe is installed, the previous accelerator subscriptions are
 * dropped and new ones are made, if the new bathyscaphe has an accelerator. The accelerator's fill
 * start stops the animation, and its work start starts it again.
 */
using TorroLor;
using TorroLor.Utils;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Boosting;
using UniRx;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes
{
    public class BoosterAnimationController : MonoBehaviour
    {
        [SerializeField] private AnimatableDetailPresenter animatableDetailPresenter;

        private BathyscapheModule module;
        private Accelerator accelerator;
        private CompositeDisposable acceleratorSubscription;
        private CompositeDisposable commonSubscription = new CompositeDisposable();

        [Inject]
        void Inject(IGamingManager gaming)
        {
            module = gaming.State.BathyscapheModule;     
        }

        private void Awake()
        {
            module.OnBathyscapheInstalled.Subscribe(BathyscapheChanged).AddTo(commonSubscription);
            // Applies the bathyscaphe that is already installed, since the event only reports
            // later installs.
            BathyscapheChanged(module.Bathyscaphe);
        }

        private void OnDestroy()
        {
            commonSubscription.SafeUnsubscribe();
            acceleratorSubscription.SafeUnsubscribe();
        }
        
        private void BathyscapheChanged(Bathyscaphe bathyscaphe)
        {
            // Drops the old accelerator's events first, so a replaced bathyscaphe no longer drives
            // the animation.
            acceleratorSubscription.SafeUnsubscribe();
            accelerator = null;

            if (bathyscaphe == null)
            {
                return;
            }
            
            // Assigns and tests in one step. A bathyscaphe without an accelerator leaves nothing
            // subscribed.
            if ((accelerator = bathyscaphe.Accelerator) == null)
            {
                return;
            }

            acceleratorSubscription = new CompositeDisposable();
            accelerator.OnStartFill.Subscribe(OnStartBoosterAnimation).AddTo(acceleratorSubscription);
            accelerator.OnStartWork.Subscribe(OnStopBoosterAnimaton).AddTo(acceleratorSubscription);
        }

        private void OnStartBoosterAnimation(Null @null = null)
        {
            animatableDetailPresenter.StopActiveAnimation();
        }
        
        private void OnStopBoosterAnimaton(Null @null = null)
        {
            animatableDetailPresenter.StartActiveAnimation();
        }
    }
}
