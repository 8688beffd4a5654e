/*
 * Shows a blocking message on the store item for the bathyscaphe that is next to unlock, and hides
 * it for every other item. The tutorial gift text is tried first. If that tutorial step is already
 * done, the message instead asks the player to fully upgrade the current bathyscaphe's engine. If
 * neither applies, the container is hidden.
 */
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.BathyscapheStore
{
    public class BathyscapheBlockedContainer : MonoBehaviour
    {
        [SerializeField]
        private Text text;

        public void UpdateForBathyscaphe(BathyscapheModule module, Bathyscaphe bathyscaphe, TutorialManager tutorialManager)
        {
            bool shown = TryShowForTutorial(module, bathyscaphe, tutorialManager);
            // The short-circuit || runs the engine check only when the tutorial text was not
            // shown, so the tutorial message is never overwritten.
            shown = (shown || TryShowForCompletePreviousBathyscaphe(module, bathyscaphe));
            base.gameObject.SetActive(shown);
        }

        private bool TryShowForTutorial(BathyscapheModule module, Bathyscaphe bathyscaphe, TutorialManager tutorialManager)
        {
            if (module.BathyscapheToUnlock != bathyscaphe)
            {
                return false;
            }
            // Once the gift tutorial is completed this path yields nothing, leaving the engine
            // requirement as the only reason to block.
            if (tutorialManager.State.NewBathyscapheGiftCompleted)
            {
                return false;
            }
            text.text = LocalizationUtils.Instance.GetString("TUTORIAL_NEW_BATHYSCAPHE_DESC", false);
            return true;
        }

        private bool TryShowForCompletePreviousBathyscaphe(BathyscapheModule module, Bathyscaphe bathyscaphe)
        {
            if (module.BathyscapheToUnlock != bathyscaphe)
            {
                return false;
            }
            // The check is made on the current bathyscaphe, not on the one being unlocked; a fully
            // upgraded engine means no block.
            if (module.Bathyscaphe.IsDetailFullyUpgraded(DetailType.Engine))
            {
                return false;
            }
            int detailTypeMaxLevel = module.Bathyscaphe.GetDetailTypeMaxLevel(DetailType.Engine);
            string format = LocalizationUtils.Instance.GetString("BATHYSCAPHE_CRAFT_MAX_ENGINE", false);
            // The current bathyscaphe's engine max level is passed as the first format argument to
            // the localized text.
            text.text = string.Format(format, detailTypeMaxLevel);
            return true;
        }
    }
}
