/*
 * Holds one country's weights for the three networks and turns them into a randomized show order.
 * Weights are read in a fixed slot order and scaled so the largest ordinary weight becomes 1. A
 * weight of 10000 or more is forced: it is never scaled or randomized, so it sorts ahead of every
 * ordinary one. A negative weight marks the network as unavailable.
 */
using System;
using System.Collections.Generic;

using JetBrains.Annotations;

using SimpleJSON;

using UnityEngine;

namespace TorroLor.Ads
{
    internal class Distribution
    {
        private const int forcedAdsStartPriority = 10000;
        private const int maxSupportedAdsCount   = 3;

        private int activeAdsCount;

        [NotNull] private readonly string[] adsNames      = new string[maxSupportedAdsCount];
        [NotNull] private readonly float[]  adsPriorities = new float[maxSupportedAdsCount];

        [NotNull] private readonly float[] adsWeightBuffer = new float[maxSupportedAdsCount];
        [NotNull] private readonly int[]   adsOrderBuffer  = new int[maxSupportedAdsCount];

        internal Distribution([NotNull] JSONNode node)
        {
            var index = 0;
            // Slot indices 0 to 2 must fit maxSupportedAdsCount; a network absent from the node
            // gets the default -1 and counts as unavailable.
            ReadAds(index++, AdsDefaults.applovinAdsKey, node);
            ReadAds(index++, AdsDefaults.unityAdsKey,    node);
            ReadAds(index++, AdsDefaults.facebookAdsKey, node);

            NormalizePriorities();
        }

        internal bool IsModuleAvailable([NotNull] string name)
        {
            for (int i = 0; i < adsNames.Length; i++)
            {
                if (string.Equals(name, adsNames[i]) == false)
                {
                    continue;
                }

                return adsPriorities[i] >= 0f;
            }

            return false;
        }

        internal void PrioritizeAds([NotNull] List<string> nameBuffer)
        {
            nameBuffer.Clear();
            for (int i = 0; i < maxSupportedAdsCount; i++)
            {
                adsOrderBuffer[i]  = i;
                adsWeightBuffer[i] = adsPriorities[i];
                if (adsWeightBuffer[i] < forcedAdsStartPriority)
                {
                    // Each ordinary weight is scaled by a fresh random factor, so a higher weight
                    // wins more often but not always.
                    adsWeightBuffer[i] *= UnityEngine.Random.Range(0f, 1f);
                }
            }

            // Array.Sort orders weights ascending and moves the slot indices with them; the loop
            // below reads from the end to get the highest first.
            Array.Sort(adsWeightBuffer, adsOrderBuffer);

            for (var i = maxSupportedAdsCount - 1; i >= 0; i--)
            {
                if (adsWeightBuffer[i] < 0f)
                {
                    continue;
                }

                // Example: applovin 0.5, unity 1 and facebook -1 with factors 0.8 and 0.3 give 0.4
                // and 0.3, so the order is applovin, unity, and the negative facebook is skipped.
                nameBuffer.Add(adsNames[adsOrderBuffer[i]]);
            }
        }

        private void ReadAds(int index, [NotNull] string name, [NotNull] JSONNode node)
        {
            adsNames[index] = name;
            var priorityNode = node[name];
            adsPriorities[index] = priorityNode.GetFloatOrDefault(-1);
        }

        private void NormalizePriorities()
        {
            var max = 0f;
            for (int i = 0; i < adsPriorities.Length; i++)
            {
                if (adsPriorities[i] < 0)
                {
                    continue;
                }

                if (adsPriorities[i] >= forcedAdsStartPriority)
                {
                    continue;
                }

                max = Mathf.Max(max, adsPriorities[i]);
            }

            // With no positive ordinary weight nothing is divided, which also avoids dividing by
            // zero; weights 2 and 4 become 0.5 and 1.
            if (max == 0f)
            {
                return;
            }

            for (int i = 0; i < adsPriorities.Length; i++)
            {
                if (adsPriorities[i] < 0)
                {
                    continue;
                }

                if (adsPriorities[i] >= forcedAdsStartPriority)
                {
                    continue;
                }

                adsPriorities[i] /= max;
            }
        }
    }
}
