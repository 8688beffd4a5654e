/*
 * Loads the configured licence entries from JSON as License.Base objects, which Licensor looks up
 * by id.
 */
using DrasaRa.Bathyscapher.Model.Core.Configuration;

namespace DrasaRa.Bathyscapher.Model.Gaming.Storaging
{
	using SimpleJSON;

	public class LicenseDataContainer : EntitiesContainer<License.Base>
	{
		public LicenseDataContainer(JSONNode node) : base(node)
		{}


		protected override License.Base CreateEntity(JSONNode node)
		{
			return new License.Base(node);
		}
	}
}
