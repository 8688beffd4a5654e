/*
 * Labels a store item as one of the player's old bathyscaphes or as the current one, and hides the
 * container for any other bathyscaphe. The show button's clicks are exposed as a stream.
 */
using System;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.BathyscapheStore
{
    public class BathyscapheBasicContainer : MonoBehaviour
    {
        [SerializeField]
        private Text info;

        [SerializeField]
        private Button showButton;

        [SerializeField]
        private string oldBathyscapheTermKey;

        [SerializeField]
        private string myBathyscapheTermKey;

        private System.IObservable<Unit> onShowButtonClick;

        public System.IObservable<Unit> OnShowButtonClick
        {
            get
            {
                // The stream is built on first access and cached, so every later subscriber gets
                // the same wrapper around the button's click event.
                return onShowButtonClick ?? (onShowButtonClick = showButton.onClick.AsObservable());
            }
        }

        public void UpdateForBathyscaphe(BathyscapheModule module, Bathyscaphe bathyscaphe)
        {
            bool visible = false;
            if (bathyscaphe != null)
            {
                // The old-list check comes first, so a bathyscaphe that is both in OldBathyscaphes
                // and equal to module.Bathyscaphe gets the old label.
                if (module.OldBathyscaphes.Contains(bathyscaphe))
                {
                    info.text = LocalizationUtils.Instance.GetString(oldBathyscapheTermKey, false).ToUpper();
                    visible = true;
                }
                else if (bathyscaphe == module.Bathyscaphe)
                {
                    info.text = LocalizationUtils.Instance.GetString(myBathyscapheTermKey, false).ToUpper();
                    visible = true;
                }
            }
            // A null or unmatched bathyscaphe hides the container and leaves its previous label
            // text in place.
            base.gameObject.SetActive(visible);
        }
    }
}
