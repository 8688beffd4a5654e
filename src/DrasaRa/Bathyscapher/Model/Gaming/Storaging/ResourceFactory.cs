/*
 * Turns resource ids or saved JSON into Resource instances backed by a Resource.Base looked up by
 * id in the data container. Each creation path returns null when the id has no base, so callers
 * can drop unknown ids.
 */
using TorroLor;
using TorroLor.Utils;
using DrasaRa.Bathyscapher.Model.Saving;

namespace DrasaRa.Bathyscapher.Model.Gaming.Storaging
{
	public class ResourceFactory
	{
		private ResourcesDataContainer container;

		public ResourceFactory(ResourcesDataContainer container)
		{
			this.container = container;
		}
		
		
		public int ItemsCount => container.Count;
		
		public Resource.Base GetBaseById(int id)
		{
			return container.GetById(id);
		}
		
		public Resource CreateResourceWithId(int id)
		{
			var resourceBase = GetBaseById(id);
			return resourceBase == null ? null : new Resource(resourceBase);
		}
		
		public Resource CreateFromData(SimpleJSON.JSONNode data)
		{
			// This first Resource is only a parse of the saved node used to read its Id; the
			// returned instance combines it with the looked-up base.
			var resource = new Resource(data);
			var resourceBase = GetBaseById(resource.Id);
			return resourceBase == null ? null : new Resource(resource, resourceBase);
		}

		public bool CanCreateResourceWithId(int id)
		{
			return GetBaseById(id) != null;
		}
	}
}
