/*
 * Spawns pooled big-fish behaviours under a parent transform after random delays, and keeps a set
 * of live fish so each can be despawned once and all can be cleared together. Setup starts the
 * timer only when SkeletonData has been assigned. Reset despawns every tracked fish and clears
 * SkeletonData, so it must be assigned again before the next Setup. Each spawned fish gets the
 * control handler, the skeleton data, a random skin and a back-reference to this dispencer. Its
 * depth is taken from the inherited zPositions.
 */
using System.Collections.Generic;
using DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes;
using Spine.Unity;
using Zenject;
using Random = UnityEngine.Random;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration.BigFish
{
    public class BigFishDispencer : OceanDispencer
    {
        [UnityEngine.SerializeField]
        private UnityEngine.Transform parent;

        [UnityEngine.SerializeField]
        private float minAppearTime;

        [UnityEngine.SerializeField]
        private float maxAppearTime;

        [UnityEngine.SerializeField]
        private BathyscapheControlHandler bathyscapheControlHandler;
        
        private BigFishBehaviourPool pool;

        /// <summary>
        /// Holds the fish currently out of the pool. HideBehaviour checks it, so a fish that was
        /// already hidden or reset is not despawned a second time.
        /// </summary>
        private HashSet<BigFishBehaviour> behaviours = new HashSet<BigFishBehaviour>();

        /// <summary>
        /// Must be set before Setup, which does nothing while this is null. Reset sets it back to
        /// null.
        /// </summary>
        public SkeletonDataAsset SkeletonData { get; set; }

        public BathyscapheControlHandler BathyscapheControlHandler => bathyscapheControlHandler;

        [Inject]
        private void Inject(BigFishBehaviourPool pool)
        {
            this.pool = pool;
        }

        protected override void ShowBehaviour()
        {
            var behaviour = pool.Spawn();
            behaviours.Add(behaviour);
            behaviour.bathyscapheControlHandler = bathyscapheControlHandler;
            behaviour.SkeletonData = SkeletonData;
            behaviour.RandomizeSkin();
            behaviour.dispencer = this;
            // SetParent keeps the world transform by default, which changes local scale under a
            // scaled parent. Saving the scale and restoring it keeps the prefab's own size.
            var scale = behaviour.transform.localScale;
            behaviour.transform.SetParent(parent);
            behaviour.transform.localScale = scale;
            var position = behaviour.transform.localPosition;
            // The integer Random.Range excludes its upper bound, so every index from 0 to Length-1
            // can be picked. For example, with three entries each has a one-in-three chance. With
            // no entries the fish sits at z 0.
            if (zPositions != null && zPositions.Length > 0)
                position.z = zPositions[Random.Range(0, zPositions.Length)];
            else
                position.z = 0;
            behaviour.transform.localPosition = position;
        }

        public override void HideBehaviour(OceanItemBehaviour behaviour)
        {
            // The cast gives null for any other item type, and the private overload then does
            // nothing.
            HideBehaviour(behaviour as BigFishBehaviour);
        }
        
        public override void Setup()
        {
            if (SkeletonData == null)
                return;
            ResetTimer();
            base.Setup();
        }

        public override void Reset()
        {
            base.Reset();
            foreach (var behaviour in behaviours)
                pool.Despawn(behaviour);
            behaviours.Clear();
            SkeletonData = null;
        }

        protected override void ResetTimer()
        {
            // The float Random.Range includes both ends. For example, with min 5 and max 15 the
            // next appearance comes somewhere from 5 to 15 seconds later.
            timeToAppear = Random.Range(minAppearTime, maxAppearTime);
        }

        private void HideBehaviour(BigFishBehaviour behaviour)
        {
            // Ignoring fish not in the set makes repeated or foreign hide calls harmless.
            if (behaviour == null || !behaviours.Contains(behaviour))
                return;
            behaviours.Remove(behaviour);
            pool.Despawn(behaviour);
        }
    }
}
