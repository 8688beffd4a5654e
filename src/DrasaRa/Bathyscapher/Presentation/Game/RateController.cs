/*
 * Asks the rate feature to open its rate prompt after a positive moment, which here is installing
 * a bathyscaphe, once the scene is free. The positive event is remembered in a flag. The prompt is
 * tried right away and again whenever all screens close. It only opens when no screen, no teleport
 * and no active repeller is shown. Sending the app to the background clears the pending event.
 */
using TorroLor;
using TorroLor.GameCore;
using TorroLor.GameCore.Features.Rate;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Repeller;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using UniRx;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game
{
    public class RateController : MonoBehaviour
    {
        private RateFeature rate;
        private bool hasPositiveEvent;


        private IGamingManager gamingManager;
        private ScreenSystem screenSystem;
        private RepellerProcessor repellerProcessor;

        [Inject]
        private void Inject(IGamingManager gamingManager, ScreenSystem screenSystem)
        {
            this.gamingManager = gamingManager;
            this.screenSystem = screenSystem;
            this.repellerProcessor = gamingManager.State.RepellerProcessor;
        }

        private void Start()
        {
            rate = BBGC.Features.GetFeature<RateFeature>();
            
            // Skip(1) ignores the first value the stream sends, so only later installs count.
            this.gamingManager.State.BathyscapheModule.OnBathyscapheInstalled.Skip(1).Subscribe(_ =>
            {
                OnPositiveEvent();
            }).AddTo(this);
            
            screenSystem.OnAllScreenClosed.Subscribe(_ =>
            {
                TryToShowRate();
            });
        }
        
        private void OnPositiveEvent()
        {
            hasPositiveEvent = true;
            
            TryToShowRate();
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                // A positive event does not survive the app going to the background, so the prompt
                // never opens on return for an older event.
                hasPositiveEvent = false;
            }
        }

        private void TryToShowRate()
        {
            if (!hasPositiveEvent || screenSystem.IsHasAnyScreen || gamingManager.TeleportIsShow || repellerProcessor.IsEnabled)
            {
                return;
            }
            
            // The flag is cleared after the request, so one event leads to at most one attempt.
            rate.TryToOpenRate();
            
            hasPositiveEvent = false;
        }
    }
}
