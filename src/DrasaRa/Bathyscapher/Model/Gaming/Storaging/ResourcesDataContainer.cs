/*
 * Loads resource base definitions from a JSON node through the generic entities container, which
 * ResourceFactory queries by id.
 */
using DrasaRa.Bathyscapher.Model.Core.Configuration;

namespace DrasaRa.Bathyscapher.Model.Gaming.Storaging
{
	using SimpleJSON;

	public class ResourcesDataContainer : EntitiesContainer<Resource.Base>
	{
		public ResourcesDataContainer(JSONNode node) : base(node)
		{}
		
		
		protected override Resource.Base CreateEntity(JSONNode node)
		{
			return new Resource.Base(node);
		}
	}
}
