/*
 * Effect dot bound to the bathyscaphe effect module that accepts only in-game extraction effects;
 * selection, sizing and timing come from EffectDotController.
 */
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes.Effects
{
    public sealed class ExtractEffectDotController : EffectDotController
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
