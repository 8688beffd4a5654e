/*
 * Entity container that builds each Bathyscaphe.Base configuration entry from its JSON node
 * through CreateEntity.
 */
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming
{
	public sealed class BathyscaphesDataContainer : DrasaRa.Bathyscapher.Model.Core.Configuration.EntitiesContainer<Bathyscaphe.Base>
	{
		public BathyscaphesDataContainer(JSONNode node) : base(node) {
		}


		protected override Bathyscaphe.Base CreateEntity(JSONNode node)
		{
			return new Bathyscaphe.Base(node);
		}
	}
}
