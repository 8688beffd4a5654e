/*
 * Lets the effect-dot indicator react only to bathyscaphe speed effects that are marked to show in
 * game.
 */
using DrasaRa.Bathyscapher.Model.Gaming.Effects;

namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes.Effects
{
    public sealed class BoostEffectDotController : EffectDotController
    {
        protected override EffectModule GetModule(EffectProcessor processor)
        {
            return processor.BathyscapheEffects;
        }

        protected override bool IsValidEffect(Effect effect)
        {
            return effect != null && effect.ShowInGame && effect is BathyscapheSpeedEffect;
        }
    }
}
