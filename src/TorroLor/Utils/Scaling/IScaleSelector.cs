/*
 * Detects the graphic scale and exposes it along with the current float scale.
 */
using TorroLor.Resolutor;

namespace TorroLor.Utils.Scaling
{
    public interface IScaleSelector
    {
        Scale GraphicScale { get; }
        float CurrentScale { get; }

        void DetectScale();
    }
}
