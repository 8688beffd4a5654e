using System;
using System.Collections.Generic;
using UnityEngine;

namespace DrasaRa.Common
{
    public static class RandomUtils
    {
        /// <summary>
        /// The probabilities are absolute: {0.1, 0.2} gives 0 one time in ten, 1 two times in ten
        /// and -1 (no index) the rest of the time. Callers handle -1 themselves.
        /// </summary>
        public static int GetRandomIndexFromProbabilityArray(float[] probabilities)
        {
            float draw = UnityEngine.Random.value;
            float sum = 0f;
            for (int i = 0; i < probabilities.Length; i++)
            {
                sum += probabilities[i];
                if (draw < sum)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// The values are weights, relative to their sum: {3: 1, 5: 3} gives key 5 three times in
        /// four. All weights zero gives the first key, an empty map gives -1.
        /// </summary>
        public static int GetRandomKeyFromPorbabilityMap(IDictionary<int, float> probabilities)
        {
            float total = 0f;
            foreach (var pair in probabilities)
            {
                total += Mathf.Max(pair.Value, 0f);
            }

            int result = -1;
            float draw = UnityEngine.Random.value * total;
            foreach (var pair in probabilities)
            {
                result = pair.Key;
                draw -= Mathf.Max(pair.Value, 0f);
                if (total <= 0f || draw < 0f)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Weighted pick, the weights relative to their sum. An empty list gives default; all
        /// weights zero gives an item picked evenly.
        /// </summary>
        public static T GetRandomItem<T>(this IList<T> items, Func<T, float> weight)
        {
            if (items == null || items.Count == 0)
            {
                return default(T);
            }

            float total = 0f;
            for (int i = 0; i < items.Count; i++)
            {
                total += Mathf.Max(weight(items[i]), 0f);
            }

            if (total <= 0f)
            {
                return items[UnityEngine.Random.Range(0, items.Count)];
            }

            float draw = UnityEngine.Random.value * total;
            for (int i = 0; i < items.Count; i++)
            {
                draw -= Mathf.Max(weight(items[i]), 0f);
                if (draw < 0f)
                {
                    return items[i];
                }
            }

            // Random.value can be 1, putting the draw on the total itself.
            return items[items.Count - 1];
        }
    }
}
