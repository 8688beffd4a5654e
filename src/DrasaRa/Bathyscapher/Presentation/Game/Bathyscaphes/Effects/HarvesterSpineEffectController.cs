/*
 * Spine controller that sets its animation time scale from in-game extraction effects in the
 * bathyscaphe module, using SpineEffectController's logic.
 */
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;

namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes.Effects
{
    public class HarvesterSpineEffectController : SpineEffectController
    {
        protected override EffectModule GetModule(EffectProcessor processor)
        {
            return processor.BathyscapheEffects;
        }

        protected override bool IsValidEffect(Effect effect)
        {
            return effect != null &&
                   effect.ShowInGame &&
                   effect is BathyscapheExtractionEffect;
        }
    }
}
