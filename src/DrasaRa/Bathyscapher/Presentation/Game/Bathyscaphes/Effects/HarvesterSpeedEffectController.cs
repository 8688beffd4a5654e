/*
 * Accepts in-game extraction effects from the bathyscaphe module but has an empty PrepareView, so
 * this class draws nothing for them.
 */
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;

namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes.Effects {
    public class HarvesterSpeedEffectController : EffectBaseController {
        protected override EffectModule GetModule(EffectProcessor processor) {
            return processor.BathyscapheEffects;
        }

        protected override bool IsValidEffect(Effect effect) {
            return effect != null &&
                   effect.ShowInGame &&
                   effect is BathyscapheExtractionEffect;
        }

        /// <summary>
        /// Left empty, so an effect change triggers no view work in this class.
        /// </summary>
        protected override void PrepareView() {}
    }
}
