/*
 * Fills a Clan from the response's "clan" node, reusing the clan given at construction when it is
 * not null and creating one otherwise; conversion always reports success.
 */
using TorroLor.Clans.Model;
using TorroLor.GameCore.Networking;
using SimpleJSON;

// ReSharper disable once CheckNamespace
namespace TorroLor.Clans.Networking
{
	internal class GetClanRequestConverter : DataConverter<Clan>
	{
		internal GetClanRequestConverter(Clan clan, Block<Clan> onConvert) : base(onConvert, null, clan)
		{
		}
		
		protected override bool Convert(ref Clan instance, JSONNode data)
		{
			if (instance == null)
			{
				instance = new Clan();
			}
			instance.FromJson(data["clan"]);
			return true;
		}
	}
	
}
