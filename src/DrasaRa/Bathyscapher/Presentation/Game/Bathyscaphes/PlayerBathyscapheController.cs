/*
 * Binds the base BathyscapheController to the player's bathyscaphe module. After Init, each
 * installed bathyscaphe is assigned to Bathyscaphe. When AutoDetailInstall is set, that
 * bathyscaphe's detail installations are forwarded to UpdateForDetail. While a bathyscaphe loads,
 * the controller asks the scene loader to stay up and asks it to hide 0.2 s after loading
 * finishes.
 */
using System;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.SceneLoading;
using UniRx;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes
{
    public class PlayerBathyscapheController : BathyscapheController
    {
        private BathyscapheModule bathyscapheModule;

        private SceneLoader sceneLoader;

        private bool initiated;

        private IDisposable moduleSubscription;

        private IDisposable bathyscapheSubscription;

        private IDisposable hideLoaderSubscription;
        
        [Inject]
        private void Inject(IGamingManager gaming, SceneLoader sceneLoader)
        {
            bathyscapheModule = gaming.State.BathyscapheModule;
            this.sceneLoader = sceneLoader;
        }

        public override void Init()
        {
            // Guards against a second Init adding a duplicate installation subscription.
            if (initiated)
            {
                return;
            }
            
            initiated = true;
            moduleSubscription = bathyscapheModule.OnBathyscapheInstalled.Subscribe(OnBathyscapheInstalled);
        }

        public override void Dispose()
        {
            // Makes repeated Dispose calls do nothing after the first.
            if (Disposed)
            {
                return;
            }
            
            base.Dispose();
            
            moduleSubscription.SafeUnsubscribe();
            bathyscapheSubscription.SafeUnsubscribe();
            hideLoaderSubscription.SafeUnsubscribe();
        }

        private void OnBathyscapheInstalled(Bathyscaphe bathyscaphe)
        {
            if (AutoDetailInstall)
            {
                // Subscribes to the module's current Bathyscaphe before the property is set.
                SubscribeToDetailInstallation();
            }
            
            Bathyscaphe = bathyscaphe;
        }

        private void SubscribeToDetailInstallation()
        {
            // Detail events from a previously installed bathyscaphe are cut off before the new one
            // is subscribed.
            bathyscapheSubscription.SafeUnsubscribe();
            bathyscapheSubscription = bathyscapheModule.Bathyscaphe.OnDetailInstalled.Subscribe(OnDetailInstalled);
        }
        
        private void OnDetailInstalled(Model.Gaming.Details.Detail detail)
        {
            UpdateForDetail(detail, InstallAnimated);
        }

        protected override void OnBathyscapheLoadStarted()
        {
            sceneLoader.RequestHoldLoader(this);
        }

        protected override void OnBathyscapheLoadFinished()
        {
            // The timer is kept as a subscription so Dispose can cancel a hide request that is
            // still pending.
            hideLoaderSubscription = Observable.Timer(TimeSpan.FromSeconds(0.2))
                .Subscribe(_ =>
                {
                    sceneLoader.RequestHideLoader(this);
                });
        }
    }
}
