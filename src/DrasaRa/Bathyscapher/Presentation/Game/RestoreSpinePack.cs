/*
 * Holds, in read-only fields, the background and foreground Spine skeleton data assets that
 * RepairBackgroundController receives in its pack callback and applies to its two skeleton
 * graphics.
 */
using System;
using TorroLor.Bundler;
using Spine.Unity;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DrasaRa.Bathyscapher.Presentation.Game
{
    public class RestoreSpinePack
    {
        public readonly SkeletonDataAsset backgroundAsset;
        public readonly SkeletonDataAsset foregroundAsset;

        public RestoreSpinePack(SkeletonDataAsset backgroundAsset, SkeletonDataAsset foregroundAsset)
        {
            this.backgroundAsset = backgroundAsset;
            this.foregroundAsset = foregroundAsset;
        }
    }
}
