/*
 * Contract for objects that serialize themselves into a SimpleJSON node.
 */
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Saving
{
	public interface IEncodable
	{
		JSONNode ToJSON();
	}
}
