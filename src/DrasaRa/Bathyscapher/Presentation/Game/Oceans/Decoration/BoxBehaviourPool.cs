/*
 * Zenject memory pool that spawns and despawns BoxBehaviour components.
 */
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration
{
    public class BoxBehaviourPool : MonoMemoryPool<BoxBehaviour>
    {
    }
}
