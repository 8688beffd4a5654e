using DrasaRa.Bathyscapher.Model.Core.Configuration;

using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.Effects {
    /// <summary>
    /// Represents data container for all effect base values.
    /// </summary>
    public class EffectsDataContainer : EntitiesContainer<Effect.Base> {
        public EffectsDataContainer(JSONNode node) : base(node) { }

        /// <summary>
        /// Each configuration node becomes one Effect.Base, which EffectsFactory later looks up by
        /// id.
        /// </summary>
        protected override Effect.Base CreateEntity(JSONNode node) {
            return new Effect.Base(node);
        }
    }
}
