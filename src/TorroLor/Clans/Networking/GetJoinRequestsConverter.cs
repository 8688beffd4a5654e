/*
 * Turns the response's "incoming" object into an array of ClanUser, one per keyed child in
 * enumeration order, reusing users already held by the clan given at construction.
 */
using TorroLor.Clans.Model;
using TorroLor.GameCore.Networking;
using SimpleJSON;

// ReSharper disable once CheckNamespace
namespace TorroLor.Clans.Networking
{
	internal class GetJoinRequestsConverter : DataConverter<ClanUser[]>
	{
		private Clan clan;
		
		public GetJoinRequestsConverter(Clan clan, Block<ClanUser[]> onConvert, FailBlock onFail):base(onConvert, onFail, null)
		{
			this.clan = clan;
		}

		protected override bool Convert(ref ClanUser[] instance, JSONNode data)
		{
			var requestsNode = data ["incoming"];
			// A None-tagged "incoming" node fails the conversion and leaves the instance as it
			// was; an empty object gives a zero-length array and succeeds.
			if (requestsNode.Tag == JSONNodeType.None)
			{
				return false;
			}
			instance = new ClanUser[requestsNode.Count];
			var index = 0;
			foreach (var pair in requestsNode.ChildsWithKeys)
			{
				var key = pair.Key;
				// With a null clan or an unknown key a new ClanUser is built, while a known user
				// is refreshed in place from its JSON.
				var user = clan?.GetUser (key);
				if (user != null)
				{
					user.FromJson(pair.Value);
				}
				user = user ?? new ClanUser (pair.Value);
				instance[index] = user;
				++index;
			}
			return true;
		}
	}
}
