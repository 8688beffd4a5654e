/*
 * Collects the resources that enter this object's 2D trigger. A resource is taken only while
 * storage isn't full and the current paywall is off; otherwise it is left untouched. Once the
 * tutorial's resource messages have been shown, the pack goes into storage and a soft reward is
 * attempted. Before that, collecting only raises OnResourceIsTaken and calls the resource's
 * Collect with false arguments, leaving storage unchanged.
 */
using System;
using TorroLor;
using DrasaRa.Bathyscapher.Audio;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Paywall;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes
{
    public class ItemsCollector : MonoBehaviour
    {
        private TutorialManager tutorialManager;
        
        private ResourceStorage storage;
        
        private PaywallManager paywallManager;

        private SoundManager soundManager;

        /// <summary>
        /// Fires once for each resource taken while the tutorial resource messages are still
        /// pending.
        /// </summary>
        private readonly UniRx.Subject<Null> onResourceIsTaken = new UniRx.Subject<Null>();
        
        public IObservable<Null> OnResourceIsTaken => onResourceIsTaken;
        
        [Inject]
        private void Inject(IGamingManager gaming, TutorialManager tutorialManager, SoundManager soundManager)
        {
            storage = gaming.State.BathyscapheModule.ResourceStorage;
            paywallManager = gaming.State.PaywallManager;
            this.soundManager = soundManager;
            this.tutorialManager = tutorialManager;
        }

        public void ApplyResource(BasicResourceBehaviour resource)
        {
            // Both gates are checked before anything else, so a blocked resource plays no sound
            // and stays in the scene.
            if (!storage.IsFull && !paywallManager.CurrentPaywall.IsEnabled)
            {
                soundManager.Play(TypesOfSound.ResourceIsTaken);
                
                if (tutorialManager.State.ResourcesMessagesShowed)
                {
                    var pack = resource.ResourcePack;
                    storage.AddResourcePack(pack);
                    // The reward outcome goes to Collect so the resource can reflect whether a
                    // soft reward was granted.
                    bool giveReward = storage.TryGiveSoftRewardForPack(pack);
                    resource.Collect(giveReward);
                }
                else
                {
                    onResourceIsTaken.OnNext(null);
                    resource.Collect(false, false);
                }
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Colliders without a BasicResourceBehaviour are ignored.
            BasicResourceBehaviour resource = other.GetComponent<BasicResourceBehaviour>();
            
            if (resource == null)
            {
                return;
            }

            ApplyResource(resource);
        }
    }
}
