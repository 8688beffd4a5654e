/*
 * Atlas cache for the "core" key, which CoreScalerKey also uses.
 */
namespace TorroLor.GameCore.Graphic
{
	internal class CoreCache : BaseAtlasCache
    {
        public const string key = "core";

        protected override string Key => key;
    }
}
