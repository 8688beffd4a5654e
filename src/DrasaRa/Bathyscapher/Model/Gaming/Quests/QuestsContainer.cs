/*
 * Supplies EntitiesContainer with a factory that turns a JSON node into a Quest.Base, giving
 * QuestManager its quest list.
 */
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.Quests
{
	public class QuestsContainer : EntitiesContainer<Quest.Base>
	{
		public QuestsContainer(JSONNode node) : base(node)
		{
			
		}

		protected override Quest.Base CreateEntity(JSONNode node)
		{
			return new Quest.Base(node);
		}
	}
}
