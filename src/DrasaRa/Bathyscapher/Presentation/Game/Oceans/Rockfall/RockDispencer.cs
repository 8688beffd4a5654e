/*
 * Turns each rock dropped by the rockfall model into a pooled RockBehaviour with a random sprite
 * and a fixed scale and depth. Each one is parented beside this dispencer, and the dispencer keeps
 * a list of the live ones. When a rock is hidden while still tied to its model rock, the model is
 * told of a miss before the item is despawned. On destroy, both subscriptions are dropped and
 * every live rock is despawned with its model link cleared first, so no miss is reported.
 */
using System;
using System.Collections.Generic;
using UniRx;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Rockfall;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Rockfall
{
    public class RockDispencer : MonoBehaviour
    {
        /// <summary>
        /// Passed to each rock, which forwards its mouse down and mouse up events to it.
        /// </summary>
        [SerializeField] private Bathyscaphes.BathyscapheControlHandler bathyscapheControlHandler;
        [SerializeField] private float rockZPosition;
        [SerializeField] private float scale = .5f;
        [SerializeField] private Sprite[] rockSprites;

        private IGamingManager gaming;
        private RockBehaviourPool pool;
        private IDisposable paywallSubcription;
        private IDisposable rockfallSubscription;
        /// <summary>
        /// Live rocks. HideBehaviour acts only on members, so a second hide does nothing.
        /// </summary>
        private List<RockBehaviour> behaviours = new List<RockBehaviour>();

        [Inject]
        private void Inject(IGamingManager gaming, RockBehaviourPool pool)
        {
            this.gaming = gaming;
            this.pool = pool;
        }

        private void Awake()
        {
            foreach (var behaviour in behaviours)
            {
                behaviour.rock = null;
            }

            rockfallSubscription = gaming.State.Rockfall.OnRockDropped.Subscribe(DropRock);
        }

        private void OnDestroy()
        {
            RxUtils.SafeUnsubscribe(ref paywallSubcription);
            RxUtils.SafeUnsubscribe(ref rockfallSubscription);
            // HideBehaviour removes each item, so taking index 0 until the list is empty visits
            // every one.
            while (behaviours.Count > 0)
            {
                var behaviour = behaviours[0];
                behaviour.rock = null;
                HideBehaviour(behaviour);
            }
        }

        public void HideBehaviour(RockBehaviour behaviour)
        {
            // A null item is removed from the list and nothing is despawned.
            if (behaviour == null)
            {
                behaviours.Remove(behaviour);
                return;
            }

            if (!behaviours.Contains(behaviour))
            {
                return;
            }

            behaviours.Remove(behaviour);

            // A rock still linked to its model rock is reported as a miss. The link is then
            // cleared, so a later hide cannot report it again.
            if (behaviour.rock != null)
            {
                var module = gaming.State.Rockfall;
                if (module != null)
                {
                    module.RockMiss(behaviour.rock);
                }

                behaviour.rock = null;
            }

            pool.Despawn(behaviour);
        }

        private void DropRock(Rock rock)
        {
            var behaviour = pool.Spawn();
            behaviour.dispencer = this;
            behaviour.rock = rock;
            behaviour.bathyscapheControlHandler = bathyscapheControlHandler;
            // Integer Random.Range excludes the top, so any sprite index can be picked; an empty
            // array would throw.
            behaviour.Sprite = rockSprites[UnityEngine.Random.Range(0, rockSprites.Length)];

            behaviours.Add(behaviour);

            // Placed under this dispencer's parent, so rocks are its siblings and move in that
            // parent's local space.
            behaviour.transform.SetParent(transform.parent);
            // The x and y scale are set outright, overriding the prefab's, and Prepare multiplies
            // the sprite size by this value.
            behaviour.transform.localScale = Vector2.one * scale;

            var localPosition = behaviour.transform.localPosition;
            localPosition.z = rockZPosition;
            // Only z is set here; Prepare overwrites x and y on the first LateUpdate.
            behaviour.transform.localPosition = localPosition;
        }
    }
}
