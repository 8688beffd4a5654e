/*
 * Zenject memory pool that RocketDispencer spawns rockets from and despawns them into.
 */
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration
{
    public class RocketBehaviourPool : MonoMemoryPool<RocketBehaviour>
    { }
}
