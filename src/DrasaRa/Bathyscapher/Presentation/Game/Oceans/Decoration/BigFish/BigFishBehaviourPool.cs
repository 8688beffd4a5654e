/*
 * Zenject memory pool that spawns and recycles BigFishBehaviour components.
 */
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration.BigFish
{
    public class BigFishBehaviourPool : MonoMemoryPool<BigFishBehaviour>
    {
    }
}
