/*
 * Zenject memory pool that spawns and despawns BubbleBehaviour components.
 */
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration
{
    public class BubbleBehaviourPool : MonoMemoryPool<BubbleBehaviour>
    {
    }
}
