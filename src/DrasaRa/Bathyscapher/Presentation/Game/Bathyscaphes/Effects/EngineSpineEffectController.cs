/*
 * Spine controller that drives its animation speed from in-game bathyscaphe speed effects, using
 * the time scale logic of SpineEffectController.
 */
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;

namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes.Effects
{
    public class EngineSpineEffectController : SpineEffectController
    {
        protected override EffectModule GetModule(EffectProcessor processor)
        {
            return processor.BathyscapheEffects;
        }

        protected override bool IsValidEffect(Effect effect)
        {
            // Unlike the glitch effect, this checks ShowInGame rather than ShowWithShader.
            return effect != null &&
                   effect.ShowInGame &&
                   effect is BathyscapheSpeedEffect;
        }
    }
}
