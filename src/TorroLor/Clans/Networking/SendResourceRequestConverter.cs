/*
 * Wraps the whole response body in a new ResourceTransaction.ResourceTransition for the callback
 * given at construction; any incoming instance is replaced and conversion always reports success.
 */
using TorroLor.Clans.Model;
using TorroLor.GameCore.Networking;
using SimpleJSON;

// ReSharper disable once CheckNamespace
namespace TorroLor.Clans.Networking
{
	internal class SendResourceRequestConverter : DataConverter<ResourceTransaction.ResourceTransition>
	{
		public SendResourceRequestConverter(Block<ResourceTransaction.ResourceTransition> onConvert) 
									: base(onConvert, null, null)
		{
		}
		
		protected override bool Convert(ref ResourceTransaction.ResourceTransition instance, JSONNode data)
		{
			instance = new ResourceTransaction.ResourceTransition(data);
			return true;
		}
	}
}
