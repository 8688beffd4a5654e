/*
 * Zenject memory pool that spirit of resource items are spawned from.
 */
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration
{
    public class SpiritOfResourcePool : MonoMemoryPool<SpiritOfResourceBehaviour>
    { }
}
