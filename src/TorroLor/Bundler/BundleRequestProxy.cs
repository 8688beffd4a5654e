/*
 * Common yieldable form of an asset load request, exposing its results and whether it has
 * completed.
 */
using UnityEngine;

namespace TorroLor.Bundler
{
    public abstract class BundleRequestProxy : CustomYieldInstruction
    {
        public abstract Object[] allAssets { get; }
        public abstract Object asset { get; }
        public abstract bool IsDone { get; }
    }
}
