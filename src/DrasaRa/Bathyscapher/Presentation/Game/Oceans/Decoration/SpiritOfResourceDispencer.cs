/*
 * Spawns resource spirit items from a pool at a given point, with at most maxBehaviours alive at
 * once, and despawns them when they report back through HideBehaviour. The counter rises on each
 * spawn and falls on each non-null hide. It therefore stays correct only while each spawned item
 * is hidden exactly once. Each spirit receives its resource amount and whether the ads artifact is
 * active.
 */
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration
{
    public class SpiritOfResourceDispencer : MonoBehaviour
    {
        [SerializeField] private Transform parent;
        [SerializeField] private float behaviourZPosition;
        
        [SerializeField] private int maxBehaviours = 20;

        private int amountBehaviours;
        private MonoMemoryPool<SpiritOfResourceBehaviour> pool;
        private Model.Gaming.Artifacts.ArtifactProcessor artifactProcessor;

        [Inject]
        private void Inject(SpiritOfResourcePool pool, Model.Gaming.IGamingManager gamingManager)
        {
            this.pool = pool;
            artifactProcessor = gamingManager.State.ArtifactProcessor;
        }

        public void ShowBehaviour(Vector3 startPos, Model.Gaming.Storaging.ResourceAmount resourceAmount)
        {
            // At the cap the request is dropped, not queued.
            if (amountBehaviours >= maxBehaviours)
            {
                return;
            }
            
            var newBehaviour = pool.Spawn();
            newBehaviour.dispencer = this;
            newBehaviour.transform.SetParent(parent);
            // x and y come from startPos, while z is always behaviourZPosition, so all spirits
            // share one depth.
            var pos = new Vector3(startPos.x, startPos.y, behaviourZPosition);
            newBehaviour.transform.position = pos;
            newBehaviour.SetData(resourceAmount, artifactProcessor.AdsArtifact.IsActive);
            amountBehaviours++;
        }

        public void HideBehaviour(SpiritOfResourceBehaviour behaviour)
        {
            if (behaviour == null)
            {
                return;
            }

            pool.Despawn(behaviour);
            amountBehaviours--;
        }
    }
}
