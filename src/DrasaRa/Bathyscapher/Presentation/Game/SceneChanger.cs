/*
 * Decides when to leave the game scene: it loads the afloat scene once oxygen runs out, or the
 * transit scene when the journey reports a new location. Checks run on oxygen-empty and
 * level-changed events, when a surfacing blocker is removed, when the clans panel closes, and once
 * one second after Start. Both checks refuse while waitCheck is set, any blocker is registered,
 * the basic tutorial is unfinished or the clans panel is shown. Surfacing is always tried before
 * transit.
 */
using System.Collections.Generic;
using TorroLor.GameCore;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.Presentation.Game.Oceans; 
using DrasaRa.Bathyscapher.SceneLoading;
using UniRx;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DrasaRa.Bathyscapher.Presentation.Game
{
    public class SceneChanger : MonoBehaviour
    {
        SceneLoader loader;
        OxygenStorage storage;
        LevelProcessor levelProcessor;
        IGamingManager gamingManager;
        TutorialManager tutorialManager;
        TorroLor.GameCore.Features.Clans.ClansFeature clansFeature;
        /// <summary>
        /// Objects that currently forbid scene changes. Being a set, it counts the same blocker
        /// registered twice only once.
        /// </summary>
        HashSet<object> blockers = new HashSet<object>();


        /// <summary>
        /// Set at Start and whenever the clans panel hides. While it is true both checks fail, and
        /// only CheckAll clears it.
        /// </summary>
        bool waitCheck;
        
        [Zenject.Inject]
        private void Inject(SceneLoader loader, IGamingManager gaming, TutorialManager tutorialManager)
        {
            this.loader = loader;
            storage = gaming.State.BathyscapheModule.OxygenStorage;
            levelProcessor = gaming.State.Journey.LevelProcessor;
            gamingManager = gaming;
            this.tutorialManager = tutorialManager;
        }

        private void Start()
        {
            waitCheck = true;
            clansFeature = BBGC.Features.GetFeature<TorroLor.GameCore.Features.Clans.ClansFeature>();
            
            clansFeature.Core.OnClansShowStateChanged.Subscribe(OnClansShowStateChanged).AddTo(this);
            storage.OnOxygenEmpty.Subscribe(_ => CheckSurfacing()).AddTo(this);
            levelProcessor.OnLevelChanged.Subscribe(_ => CheckTransit()).AddTo(this);

            // The first real check is deferred by one second, and waitCheck blocks the
            // event-driven checks until then.
            LeanTween.delayedCall(gameObject, 1, CheckAll);
        }

        /// <summary>
        /// Registering only records the blocker and triggers no check; null and duplicates are
        /// ignored.
        /// </summary>
        public void RegisterSurfacingBlocker(object blocker)
        {
            if (blocker == null || !blockers.Add(blocker))
            {
                return;
            }
        }

        public void UnregisterSurfacingBlocker(object blocker)
        {
            if (blocker == null || !blockers.Remove(blocker))
            {
                return;
            }

            // Removing a blocker re-runs the checks, but they still fail while others remain. For
            // example, with two blockers registered, removing one leaves Count at 1.
            if (CheckSurfacing())
            {
                return;
            }

            CheckTransit();
        }
        
        void CheckAll()
        {
            // Runs at most once per arming of waitCheck, so the delayed call and the clans handler
            // cannot both act on the same arming.
            if (!waitCheck)
            {
                return;
            }
            waitCheck = false;
            
            if (CheckSurfacing())
            {
                return;
            }
            
            CheckTransit();
        }

        private void OnClansShowStateChanged(bool show)
        {
            if (show)
            {
                return;
            }

            // Re-arming and running at once gives the clans panel's closing a fresh check, even
            // after the startup delay has passed.
            waitCheck = true;
            CheckAll();
        }

        bool CheckSurfacing()
        {

            if (waitCheck || blockers.Count > 0 || storage == null || !storage.IsEmpty || !tutorialManager.State.BasicTutorialCompleted || clansFeature.Core.IsClansShowed)
            {
                return false;
            }

            // Returning true tells callers to skip the transit check because a scene load has
            // started.
            loader.LoadScene(new AfloatSceneParams(), UpDownLoaderParams.up);
            return true;
        }
        
        bool CheckTransit()
        {
            
            if (waitCheck || blockers.Count > 0 || levelProcessor == null || !tutorialManager.State.BasicTutorialCompleted || !gamingManager.State.Journey.NewLocation || clansFeature.Core.IsClansShowed)
            {
                return false;
            }

            loader.LoadScene(new TransitSceneParams(), UpDownLoaderParams.up);
            return true;
        }
    }
}
