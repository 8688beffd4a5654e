/*
 * Checks once, at start, whether the device looks rooted, and keeps the answer in IsJellyB for the
 * rest of the session. The check first reads the Android build tags through the Java bridge, then
 * probes each listed path on disk, and the first hit ends the check.
 */
using System.IO;
using UnityEngine;

namespace TorroLor.GameCore.Features.JellyB
{
    /// <summary>
    /// Tells whether the device is rooted: a build signed with test keys, or an su binary in one of
    /// the usual places.
    /// </summary>
    public sealed class JellyBFeature : Feature
    {
        private static readonly string[] suPaths =
        {
            "/system/bin/su", "/system/xbin/su", "/sbin/su", "/system/sd/xbin/su", "/data/local/xbin/su",
            "/data/local/bin/su", "/system/app/Superuser.apk"
        };

        internal JellyBFeature()
            : base((int)FeaturePriority.JellyB, "JellyB Feature")
        {
        }

        public bool IsJellyB { get; private set; }

        protected override void InitProcess(FeaturesInitData initData, Block onSuccess, FailBlock onFail)
        {
            IsJellyB = CheckDevice();
            Initialized();
            DelegateUtils.SafeInvoke(onSuccess);
        }

        private static bool CheckDevice()
        {
            using (var build = new AndroidJavaClass("android.os.Build"))
            {
                string tags = build.GetStatic<string>("TAGS");
                // A null tags value is skipped rather than matched, so only a tag string
                // containing test-keys counts here.
                if (tags != null && tags.Contains("test-keys"))
                {
                    return true;
                }
            }
            // Paths are tried in list order, stopping at the first file found.
            foreach (var path in suPaths)
            {
                if (File.Exists(path))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
