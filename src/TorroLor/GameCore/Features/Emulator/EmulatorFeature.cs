/*
 * Runs an emulator check through the Android activity during startup. The native method receives
 * two callbacks. One shows a localized error alert, and the other finishes this feature's
 * initialization and continues the startup chain. Startup waits until that second callback runs.
 */
using TorroLor.GameCore.Features.Alerts;
using TorroLor.GameCore.Features.Localization;
using UnityEngine;

namespace TorroLor.GameCore.Features.Emulator
{
    internal class EmulatorFeature : Feature
    {
        internal EmulatorFeature()
            : base((int)FeaturePriority.Emulator, "Emulator Feature")
        {
        }

        protected override void InitProcess(FeaturesInitData initData, Block onSuccess, FailBlock onFail)
        {
            CheckAndroidEmulator(onSuccess);
        }

        private void FinishInit(Block callback)
        {
            Initialized();
            DelegateUtils.SafeInvoke(callback);
        }

        private void CheckAndroidEmulator(Block callback)
        {
            // currentActivity is read from UnityPlayer's static field and must provide a
            // detectEmulator method that takes two runnables.
            using (var player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                AndroidJavaObject currentActivity = player.GetStatic<AndroidJavaObject>("currentActivity");
                currentActivity.Call("detectEmulator",
                    new AndroidJavaRunnable(() =>
                    {
                        OnEmulatorDetected();
                    }),
                    new AndroidJavaRunnable(() =>
                    {
                        FinishInit(callback);
                    })
                );
            }
        }

        private void OnEmulatorDetected()
        {
            AlertsFeature alerts = FeatureStorageUtils.Alerts(BBGC.Features);
            LocalizationFeature localization = FeatureStorageUtils.Localization(BBGC.Features);
            // Only the second constructor argument carries text, the localized EMULATOR string.
            alerts.AddAlert(new ErrorAlert(string.Empty, localization.Get("EMULATOR"), string.Empty));
        }
    }
}
