/*
 * Wraps the whole response body in a new ClanUserAnswer for the callback given at construction; no
 * fail callback is passed and conversion always reports success.
 */
using TorroLor.Clans.Model;
using TorroLor.GameCore.Networking;
using SimpleJSON;

// ReSharper disable once CheckNamespace
namespace TorroLor.Clans.Networking
{
	internal class GetClanUserRequestConverter : DataConverter<ClanUserAnswer>
	{
		public GetClanUserRequestConverter(Block<ClanUserAnswer> onConvert)
			: base(onConvert, null, null)
		{
		}

		protected override bool Convert(ref ClanUserAnswer instance, JSONNode data)
		{
			instance = new ClanUserAnswer(data);
			return true;
		}
	}
}
