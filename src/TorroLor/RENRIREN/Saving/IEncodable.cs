/*
 * Converts an object's data to and from a JSON node.
 */
using SimpleJSON;

namespace TorroLor.RENRIREN.Saving
{
	internal interface IEncodable
	{
		JSONNode EncodeData();

		void DecodeData(JSONNode data);
	}
}
