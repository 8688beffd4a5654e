/*
 * Entity container that builds each Accelerator.Base configuration entry from its JSON node
 * through CreateEntity.
 */
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.Boosting
{
	public sealed class AcceleratorDataContainer : DrasaRa.Bathyscapher.Model.Core.Configuration.EntitiesContainer<Accelerator.Base>
	{
		public AcceleratorDataContainer(JSONNode node) : base(node) {
		}


		protected override Accelerator.Base CreateEntity(JSONNode node)
		{
			return new Accelerator.Base(node);
		}
	}
}
