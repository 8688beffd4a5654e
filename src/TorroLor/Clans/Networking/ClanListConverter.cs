/*
 * Reads the response's "clans" array into a new list of Clan objects, one per element in array
 * order, and hands it to the callback given at construction.
 */
using System.Collections.Generic;
using TorroLor.Clans.Model;
using TorroLor.GameCore.Networking;
using JetBrains.Annotations;
using SimpleJSON;

// ReSharper disable once CheckNamespace
namespace TorroLor.Clans.Networking
{
    internal class ClanListConverter : DataConverter<List<Clan>>
    {
        internal ClanListConverter([NotNull]Block<List<Clan>> onConvert)
            : base(onConvert, null, null)
        {
        }

        protected override bool Convert(ref List<Clan> instance, JSONNode data)
        {
            // Any incoming instance is replaced; an empty array gives an empty list and still
            // reports success.
            instance = new List<Clan>();
            var clans = data["clans"];
            for (var i = 0; i < clans.Count; i++)
            {
                instance.Add(new Clan(clans[i]));
            }
            return true;
        }

    }
}
