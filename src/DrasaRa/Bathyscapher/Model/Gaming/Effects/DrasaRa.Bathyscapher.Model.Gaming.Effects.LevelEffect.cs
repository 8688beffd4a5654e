/*
 * Declares the level family of effects, whose target is a LevelProcessor, with
 * LevelResourceAppearEffect as a concrete class that takes the same constructor arguments.
 */
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;

namespace DrasaRa.Bathyscapher.Model.Gaming.Effects {
    public abstract class LevelEffect : Effect<LevelProcessor> {
        public LevelEffect(Effect.Base baseData, float power, float time, NotificationSpace space, int idArtifact) : base(
            baseData, power, time, space, idArtifact) { }
    }

    public sealed class LevelResourceAppearEffect : LevelEffect {
        public LevelResourceAppearEffect(Effect.Base baseData, float power, float time, NotificationSpace space, int idArtifact) : base(
            baseData, power, time, space, idArtifact) { }

        protected override void ApplyTo(LevelProcessor recipient) { }
    }
}
