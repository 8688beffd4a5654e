/*
 * Listens to the rockets processor and spawns one pooled rocket for each appear event. Each rocket
 * is parented under root with its local scale kept and its local depth set. Rockets hand
 * themselves back through ReturnItem, which despawns them. OnBubbleOpened forwards a rocket's
 * reward to the processor. The subscription lives from Start until OnDestroy.
 */
using System;
using DrasaRa.Bathyscapher.Model.Rockets;
using UniRx;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration
{
    public class RocketDispencer : MonoBehaviour
    {
        [SerializeField] private Transform root;
        [SerializeField] private float zPosition;
        [SerializeField] private RepellerController repellerController;
        
        private RocketsProcessor rocketsProcessor;
        private RocketBehaviourPool pool;
        private IDisposable subscription;

        public RepellerController RepellerController => repellerController;

        [Inject]
        private void Inject(Model.Gaming.IGamingManager gaming, RocketBehaviourPool pool)
        {
            rocketsProcessor = gaming.State.RocketsProcessor;
            this.pool = pool;
        }

        private void Start()
        {
            // The event payload is ignored; each event spawns exactly one rocket.
            subscription = rocketsProcessor.OnRocketAppear.Subscribe(_ => RocketAppeared());
        }

        private void OnDestroy()
        {
            RxUtils.SafeUnsubscribe(ref subscription);
        }

        public void ReturnItem(RocketBehaviour rocketBehaviour)
        {
            // A null argument is skipped, so only live rockets reach Despawn.
            if (rocketBehaviour != null)
            {
                pool.Despawn(rocketBehaviour);
            }
        }

        public void OnBubbleOpened(RocketBehaviour behaviour)
        {
            rocketsProcessor.ApplyEffect(behaviour.Reward);
        }

        private void RocketAppeared()
        {
            var behaviour = pool.Spawn();
            behaviour.dispencer = this;

            // SetParent keeps world scale by default, so the local scale is saved first and
            // restored to keep the prefab's size under root.
            var localScale = behaviour.transform.localScale;
            behaviour.transform.SetParent(root);
            behaviour.transform.localScale = localScale;

            // Only z is set here; RocketBehaviour.Prepare overwrites x and y on its first
            // LateUpdate.
            var localPosition = behaviour.transform.localPosition;
            localPosition.z = zPosition;
            behaviour.transform.localPosition = localPosition;
        }
    }
}
