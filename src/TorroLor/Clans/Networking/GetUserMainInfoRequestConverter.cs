/*
 * Wraps the whole response body in a new PlayerMainInfo for the callback given at construction;
 * conversion always reports success and no fail callback is passed.
 */
using TorroLor.Clans.Model;
using TorroLor.GameCore.Networking;
using SimpleJSON;

// ReSharper disable once CheckNamespace
namespace TorroLor.Clans.Networking
{
	internal class GetUserMainInfoRequestConverter : DataConverter<PlayerMainInfo>
	{
		public GetUserMainInfoRequestConverter(Block<PlayerMainInfo> onConvert)
			: base(onConvert, null, null)
		{
		}

		protected override bool Convert(ref PlayerMainInfo instance, JSONNode data)
		{
			instance = new PlayerMainInfo(data);
			return true;
		}
	}
}
