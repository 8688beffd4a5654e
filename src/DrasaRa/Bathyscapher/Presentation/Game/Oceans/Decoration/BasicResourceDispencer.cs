/*
 * Shared dispenser logic for resource items. A feeder supplies appear times and resource packs,
 * and spawned items come from a pool. Spawned items are tracked in a set, so they can be despawned
 * one at a time or all together. The non-generic layer resets the timer when Setup runs. The
 * generic layer gates spawning on tutorial state, hands the pack to the subclass through
 * SetupBehaviourData, and places the item under root at a random depth.
 */
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes;
using System.Collections.Generic;
using System;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration
{
    public abstract class BasicResourceDispencer : OceanDispencer
    {
        /// <summary>
        /// Subclasses assign this at injection. ResetTimer and ShowBehaviour call it, so it must be
        /// set before Setup.
        /// </summary>
        protected BasicResourceFeeder feeder;
        
        public sealed override void Setup()
        {
            // Setup is sealed, so every subclass draws a fresh timeToAppear through ResetTimer
            // before the base Setup runs. Subclasses change timing by overriding ResetTimer.
            this.ResetTimer();
            base.Setup();
        }

        protected override void ResetTimer()
        {
            this.timeToAppear = this.feeder.GenerateTimeToAppear();
        }
    }

    public abstract class BasicResourceDispencer<T> : BasicResourceDispencer where T : BasicResourceBehaviour
    {
        [SerializeField]
        private Transform root;

        public Transform bathyscaphe;

        public ItemsCollector itemsCollector;

        public BathyscapheControlHandler bathyscapheControlHandler;

        private TutorialManager tutorialManager;

        protected MonoMemoryPool<T> pool;

        /// <summary>
        /// Holds items this dispenser spawned and has not yet despawned. Because it is a set,
        /// adding the same item twice is harmless.
        /// </summary>
        private HashSet<T> behaviours = new HashSet<T>();

        protected abstract void SetupBehaviourData(T behaviour, ResourcePack pack);

        [Inject]
        private void Inject(TutorialManager tutorialManager)
        {
            this.tutorialManager = tutorialManager;
        }

        public sealed override void Reset()
        {
            base.Reset();

            // Despawn everything first and clear afterwards, because removing from the set while
            // enumerating it would throw.
            foreach (var behaviour in this.behaviours)
            {
                this.pool.Despawn(behaviour);
            }

            this.behaviours.Clear();
        }

        public sealed override void HideBehaviour(OceanItemBehaviour behaviour)
        {
            // An item of another type casts to null, and the overload below ignores it.
            this.HideBehaviour(behaviour as T);
        }

        public void HideBehaviour(T behaviour)
        {
            // Untracked or already hidden items are skipped, so nothing is despawned twice.
            if (behaviour == null || !this.behaviours.Contains(behaviour))
            {
                return;
            }

            this.behaviours.Remove(behaviour);
            this.pool.Despawn(behaviour);
        }

        protected void AddBehaviour(T behaviour)
        {
            this.behaviours.Add(behaviour);
        }

        protected override void ShowBehaviour()
        {
            // Until the basic tutorial is done, items spawn only in two cases: resource messages
            // are shown and not yet collected, or this is the first afloat and the bathyscaphe
            // move is not done. Every other tutorial state returns here.
            if (!this.tutorialManager.State.BasicTutorialCompleted)
            {
                if (!this.tutorialManager.State.ResourcesMessagesShowed ||
                    this.tutorialManager.State.ResourcesCollected)
                {
                    if (!this.tutorialManager.State.FirstAfloat || this.tutorialManager.State.BathyscapheMoveCompleted)
                    {
                        return;
                    }
                }
            }

            // A null pack from the feeder means nothing spawns this time.
            var pack = this.feeder.GenerateResourcePack();
            if (pack == null)
            {
                return;
            }

            var behaviour = this.pool.Spawn();
            this.behaviours.Add(behaviour);
            behaviour.dispencer = this;
            this.SetupBehaviourData(behaviour, pack);

            // Assigning parent keeps the world scale, which would alter localScale under root. The
            // local scale is therefore saved and restored.
            var scale = behaviour.transform.localScale;
            behaviour.transform.parent = this.root;
            behaviour.transform.localScale = scale;
            var position = behaviour.transform.localPosition;
            // Depth is picked at random from zPositions, or set to 0 when none are set.
            if (this.zPositions != null && this.zPositions.Length > 0)
            {
                position.z = this.zPositions[UnityEngine.Random.Range(0, this.zPositions.Length)];
            }
            else
            {
                position.z = 0;
            }

            behaviour.transform.localPosition = position;
        }
    }
}
