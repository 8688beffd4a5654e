using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TorroLor;

namespace SimpleJSON
{
    /// <summary>
    /// Conversions between JSON nodes and collections or protected values. Kept in the SimpleJSON
    /// namespace, the one every caller imports.
    /// </summary>
    public static class JSONExtensions
    {
        public static JSONArray ToJSONArray(this IEnumerable<string> items)
        {
            var array = new JSONArray();
            foreach (var item in items)
            {
                array.Add(item);
            }
            return array;
        }

        public static JSONArray ToJSONArray(this IEnumerable<JSONNode> items)
        {
            var array = new JSONArray();
            foreach (var item in items)
            {
                array.Add(item);
            }
            return array;
        }

        /// <summary>
        /// One converted item per child, in order; a missing node gives an empty list.
        /// </summary>
        public static List<T> ToList<T>(this JSONNode node, Func<JSONNode, T> convert)
        {
            return node.Children.Select(convert).ToList();
        }

        /// <summary>
        /// An object {"1": 0.25, "3": 0.75} gives keys 1 and 3; an array [0.25, 0.75] is keyed by
        /// index. A missing node gives an empty dictionary.
        /// </summary>
        public static IDictionary<int, float> ToProbabilityDictionary(this JSONNode node)
        {
            var result = new Dictionary<int, float>();
            int index = 0;
            foreach (var pair in node.ChildsWithKeys)
            {
                result[pair.Key == null ? index : int.Parse(pair.Key)] = pair.Value.AsFloat;
                index++;
            }
            return result;
        }

        /// <summary>
        /// Reads a value written by PLong.ToString; an absent or empty node gives defaultValue.
        /// </summary>
        public static PLong GetPLongOrDefault(this JSONNode node, PLong defaultValue)
        {
            return string.IsNullOrEmpty(node.Value) ? defaultValue : PLong.Parse(node.Value);
        }

        /// <summary>
        /// A number, or a string holding one; anything else gives defaultValue.
        /// </summary>
        public static float GetFloatOrDefault(this JSONNode node, float defaultValue)
        {
            float result;
            return float.TryParse(node.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }
    }
}
