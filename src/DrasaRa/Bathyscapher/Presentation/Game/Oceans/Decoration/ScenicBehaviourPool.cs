/*
 * Zenject memory pool that ScenicDispencer spawns scenic items from.
 */
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration
{
    public class ScenicBehaviourPool : MonoMemoryPool<ScenicBehaviour>
    { }
}
