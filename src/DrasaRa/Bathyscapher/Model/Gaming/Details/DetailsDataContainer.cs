/*
 * Supplies the configuration container with a factory that turns each JSON node into a
 * Detail.Base.
 */
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.Details
{
	public sealed class DetailsDataContainer : EntitiesContainer<Detail.Base>
	{
		public DetailsDataContainer(JSONNode node) : base(node)
		{
		}

		protected override Detail.Base CreateEntity(JSONNode node)
		{
			return new Detail.Base(node);
		}
	}
}
