/*
 * Spawns scenic decorations, each with a random sprite from the added list and a random depth from
 * zPositions. The delay until the next one is drawn between minAppearTime and maxAppearTime.
 * Spawned items are kept in a set, so Reset can despawn all of them and HideBehaviour despawns
 * only the ones it owns. Sprites must be added before Setup, which does nothing while the list is
 * empty.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration
{
    public sealed class ScenicDispencer : OceanDispencer
    {
        private List<Sprite> sprites = new List<Sprite>();
        private ScenicBehaviourPool pool;
        private HashSet<ScenicBehaviour> behaviours = new HashSet<ScenicBehaviour>();
        
        [Inject]
        private void Inject(ScenicBehaviourPool pool)
        {
            this.pool = pool;
        }

        public float minAppearTime = 2f;
        public float maxAppearTime = 10f;

        public override void Setup()
        {
            // With no sprites, neither the timer nor base setup runs, since ShowBehaviour would
            // index an empty list.
            if (sprites.Count == 0)
            {
                return;
            }
            
            ResetTimer();
            base.Setup();
        }

        public override void Reset()
        {
            // Despawns every tracked item, then clears the set and the sprites, so AddSprite must
            // run again before the next Setup.
            base.Reset();
            foreach (var behaviour in behaviours)
            {
                pool.Despawn(behaviour);
            }
            behaviours.Clear();
            sprites.Clear();
        }

        public void AddSprite(Sprite sprite)
        {
            sprites.Add(sprite);
        }

        public override void HideBehaviour(OceanItemBehaviour behaviour)
        {
            // An item of another type becomes null through the cast and is ignored.
            HideBehaviour(behaviour as ScenicBehaviour);
        }

        public void HideBehaviour(ScenicBehaviour behaviour)
        {
            // The membership check stops an item from being despawned twice, and keeps items from
            // other sources out of this pool.
            if (behaviour == null ||
                !behaviours.Contains(behaviour))
            {
                return;
            }

            behaviours.Remove(behaviour);
            pool.Despawn(behaviour);
        }

        protected override void ShowBehaviour()
        {
            var behaviour = pool.Spawn();
            behaviours.Add(behaviour);
            // Integer Random.Range excludes the upper bound, so any index from 0 to Count-1 can be
            // picked.
            behaviour.Sprite = sprites[Random.Range(0, sprites.Count)];
            behaviour.dispencer = this;

            // Assigning parent keeps world scale, so the local scale is saved and restored.
            var localScale = behaviour.transform.localScale;
            behaviour.transform.parent = transform;
            behaviour.transform.localScale = localScale;

            var localPosition = behaviour.transform.localPosition;
            // Without depth values the item sits at z 0 under the dispencer.
            if (zPositions != null &&
                zPositions.Length > 0)
            {
                localPosition.z = zPositions[Random.Range(0, zPositions.Length)];
            }
            else
            {
                localPosition.z = 0f;
            }

            behaviour.transform.localPosition = localPosition;
        }
        
        protected override void ResetTimer()
        {
            // Float Random.Range, so the defaults give a delay anywhere from 2 to 10.
            timeToAppear = Random.Range(minAppearTime, maxAppearTime);
        }
    }
}
