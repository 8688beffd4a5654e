/*
 * Builds a new list of FeedItem, one per element of the response's "timeline" array in order, for
 * the callback given at construction; conversion always reports success.
 */
using System.Collections.Generic;
using TorroLor.Clans.Model.Timeline;
using TorroLor.GameCore.Networking;
using SimpleJSON;

// ReSharper disable once CheckNamespace
namespace TorroLor.Clans.Networking
{
	internal class GetTimelineRequestConverter : DataConverter<List<FeedItem>>
	{
		public GetTimelineRequestConverter(Block<List<FeedItem>> onConvert)
			:base(onConvert, null, null)
		{}
		
		protected override bool Convert(ref List<FeedItem> instance, JSONNode data)
		{
			instance = new List<FeedItem> ();
			JSONArray feedNode = data ["timeline"].AsArray;
			foreach (var node in feedNode)
			{
				instance.Add (new FeedItem (node));
			}
			return true;
		}
	}
}
