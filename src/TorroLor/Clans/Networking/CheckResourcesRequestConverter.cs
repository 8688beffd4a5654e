/*
 * Parses a response's "requests" object into a dictionary of ClanResourceRequest, keyed by each
 * child's key, for the callback given at construction. No fail callback or preset instance is
 * passed to the base.
 */
using System.Collections.Generic;
using TorroLor.Clans.Model;
using TorroLor.GameCore.Networking;
using SimpleJSON;

// ReSharper disable once CheckNamespace
namespace TorroLor.Clans.Networking
{
	internal class CheckResourcesRequestConverter : DataConverter<Dictionary<string, ResourceTransaction.ClanResourceRequest>>
	{
		public CheckResourcesRequestConverter(Block<Dictionary<string, ResourceTransaction.ClanResourceRequest>> onConvert) 
									: base(onConvert, null, null)
		{
		}
		
		protected override bool Convert(ref Dictionary<string, ResourceTransaction.ClanResourceRequest> instance, JSONNode data)
		{
			// A new dictionary always replaces the incoming one. Conversion reports success even
			// when "requests" has no children, giving an empty dictionary.
			instance = new Dictionary<string, ResourceTransaction.ClanResourceRequest> ();
			var requestsListNode = data["requests"];
			foreach (var pair in requestsListNode.ChildsWithKeys)
			{
				instance[pair.Key] = new ResourceTransaction.ClanResourceRequest(pair.Value);
			}
			
			return true;
		}
	}
}
