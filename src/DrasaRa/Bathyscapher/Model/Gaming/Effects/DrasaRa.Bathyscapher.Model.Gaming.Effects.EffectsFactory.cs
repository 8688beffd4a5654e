/*
 * Looks up an effect's base data by id in the container and hands it to EffectBuilder, together
 * with either a time or an existing condition. An unknown id gives null before the builder is
 * reached.
 */
namespace DrasaRa.Bathyscapher.Model.Gaming.Effects {
    /// <summary>
    /// Creates effect using <see cref="EffectsDataContainer"/>.
    /// Class uses <see cref="EffectBuilder"/> to create effect.
    /// </summary>
    public class EffectsFactory {
        private EffectsDataContainer container;

        public EffectsFactory(EffectsDataContainer container) {
            this.container = container;
        }

        public int ItemsCount => container.Count;

        public Effect.Base GetBaseById(int id) {
            return container.GetById(id);
        }

        public Effect CreateEffect(int id, float power, float time, NotificationSpace space, int idArtifact) {
            var baseData = GetBaseById(id);
            if (baseData == null) {
                return null;
            }

            return EffectBuilder.Build(baseData, power, time, space, idArtifact);
        }

        public Effect CreateEffect(int id, float power, NotificationSpace space, EffectCondition condition, int idArtifact) {
            // The condition is checked first, so a null condition gives null without any lookup.
            if (condition == null) {
                return null;
            }

            var baseData = GetBaseById(id);
            if (baseData == null) {
                return null;
            }

            return EffectBuilder.Build(baseData, power, space, condition, idArtifact);
        }

        /// <summary>
        /// Returns false if resource was not registered as effect.
        /// </summary>
        public bool CanCreateResourceWithId(int id) {
            // Only tells whether the id is registered; the builder can still return null when the
            // registered name matches no effect class.
            return GetBaseById(id) != null;
        }
    }
}
