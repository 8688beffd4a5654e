using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Rockfall
{
    /// <summary>
    /// Zenject pool for rocks; spawned and despawned only through RockDispencer.
    /// </summary>
    public class RockBehaviourPool : MonoMemoryPool<RockBehaviour>
    { }
}
