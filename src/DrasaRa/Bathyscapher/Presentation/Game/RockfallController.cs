/*
 * Swaps the ocean view for the repair background while the paywall is on, and switches back when
 * it turns off. Awake subscribes to the paywall's enable and disable events, and a paywall that is
 * already on is applied at once without the loader animation. Each later switch runs in stages:
 * show the scene loader, swap the content, wait loaderTime seconds or the ocean's load callback,
 * then refresh the block controller and hide the loader. A loading blocker stays registered on the
 * ocean from enabling until disabling.
 */
using TorroLor.GameCore;
using UnityEngine;
using Zenject;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Paywall;
using DrasaRa.Bathyscapher.Presentation.Game.Oceans;
using DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration;
using DrasaRa.Bathyscapher.Presentation.Game.UI;
using DrasaRa.Bathyscapher.Presentation.UI;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using DrasaRa.Bathyscapher.SceneLoading;
using DrasaRa.Common.CameraUtils;
using UniRx;
using Null = TorroLor.Null;

namespace DrasaRa.Bathyscapher.Presentation.Game
{
    public class RockfallController : MonoBehaviour
    {
        [SerializeField]
        private OceanPresenter ocean;
                
        [SerializeField]
        private RepairBackgroundController repairBackground;

        [SerializeField]
        private float loaderTime = 1.5f;

        [SerializeField]
        private BlockableByPaywallController blockController;


        PaywallManager paywallManager;
        SceneLoader loader;
        ScreenSystem screenSystem;

        CompositeDisposable subscription = new CompositeDisposable();
        
        

        [Inject]
        private void Inject(IGamingManager gaming, SceneLoader loader, ScreenSystem screenSystem)
        {
            // Awake uses paywallManager right away, so injection must run before Awake.
            paywallManager = gaming.State.PaywallManager;
            this.loader = loader;
            this.screenSystem = screenSystem;
        }

        private void Awake()
        {
            paywallManager.OnPaywallEnabled.Subscribe(PaywallEnabled).AddTo(subscription);
            paywallManager.OnPaywallDisabled.Subscribe(PaywallDisabled).AddTo(subscription);
            // Startup case: the paywall was already on before this component subscribed.
            if (paywallManager.CurrentPaywall.IsEnabled)
            {
                PaywallEnabled(true);
            }
        }

        private void OnDestroy()
        {
            RxUtils.SafeUnsubscribe(ref subscription);
        }
        
        /// <summary>
        /// Event overload: an event-driven enabling is never treated as startup.
        /// </summary>
        private void PaywallEnabled(Null obj = null)
        {
            PaywallEnabled(false);
        }

        private void PaywallEnabled(bool onStartup)
        {
            ocean.AddLoadingBlocker(this);
            // On startup the ocean is not unloaded and no loader is shown; only the repair view
            // and the block state are set.
            if (onStartup)
            {
                repairBackground.gameObject.SetActive(true);
                blockController.CheckState();
                return;
            }

            // With a heavy screen open or a shop screen queued, the swap starts at once instead of
            // being passed to the up loader.
            if (screenSystem.IsHasAnyHeavyScreen || screenSystem.IsHasScreenInShopQueue)
            {
                ProcessPaywallEnabling();
                return;
            }
            
            loader.ShowLoader(UpDownLoaderParams.up, ProcessPaywallEnabling);
        }

        private void ProcessPaywallEnabling()
        {
            ocean.UnloadOcean();
            repairBackground.gameObject.SetActive(true);
            // The finish step is delayed by loaderTime (1.5 s by default) and the tween is bound
            // to this gameObject.
            LeanTween.delayedCall(gameObject, loaderTime, FinishPaywallEnabling);
        }

        private void FinishPaywallEnabling()
        {
            blockController.CheckState();
            loader.HideLoader();

        }

        private void PaywallDisabled(Null obj)
        {
            loader.ShowLoader(UpDownLoaderParams.down, ProcessPaywallDisabling);
        }

        private void ProcessPaywallDisabling()
        {
            repairBackground.gameObject.SetActive(false);

            ocean.RemoveLoadingBlocker(this);
            var waitForLoading =
                ocean.TryToLoadOcean(FinishPaywallDisabling);

            if (!waitForLoading)
            {
                LeanTween.delayedCall(gameObject, loaderTime, FinishPaywallDisabling);
            }
        }

        private void FinishPaywallDisabling()
        {
            repairBackground.gameObject.SetActive(false);
            blockController.CheckState();
            loader.HideLoader();

        }
    }
}
