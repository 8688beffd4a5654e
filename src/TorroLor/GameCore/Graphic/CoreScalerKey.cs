/*
 * Scaler key returning "core", the same key CoreCache uses.
 */
namespace TorroLor.GameCore.Graphic
{
    public class CoreScalerKey : ScalerKey
    {
        protected override string Key => "core";
    }
}
