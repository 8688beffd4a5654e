/*
 * Shows the bathyscaphe's speed in a text field. At injection it either reads the bathyscaphe
 * module right away, if the app is already initialized, or waits for the initialization
 * notification. Either path ends in OnAppInitialized, which stores the module, drops the
 * subscription and fills in the text. The text is refreshed again each time the component is
 * enabled.
 */
using TorroLor;

using DrasaRa.Bathyscapher.Model;
using DrasaRa.Bathyscapher.Model.Gaming;

using System;

using UniRx;

using UnityEngine;
using UnityEngine.UI;

using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Loader
{
    public class SpeedParameterController
        : MonoBehaviour
    {
        #region Fields
        public Text parameterValueText;

        private BathyscapheModule module;

        private IDisposable subscription;
        #endregion Fields

        #region Methods
        [Inject]
        private void Inject(AppController appController)
        {
            if (appController.IsInitialized)
            {
                this.OnAppInitialized(appController);
            }
            else
            {
                this.subscription = appController.OnInitalizeComplete
                    .Subscribe(this.OnAppInitialized);
            }
        }

        private void OnDestroy()
        {
            this.subscription.SafeUnsubscribe();
        }

        /// <summary>
        /// May run before the module is known, in which case the text is cleared.
        /// </summary>
        private void OnEnable()
        {
            this.UpdateText();
        }

        private void UpdateText()
        {
            // The text stays empty whenever the module or its power parameter is missing.
            var power = this.module != null ? this.module.Bathyscaphe.PowerParam : null;

            if (power != null)
            {
                // Two fixed decimal places: for example, 3.456 shows as "3.46" and 3 as "3.00".
                this.parameterValueText.text = $"{power.Speed:0.00}";
            }
            else
            {
                this.parameterValueText.text = string.Empty;
            }
        }

        private void OnAppInitialized(AppController appController)
        {
            this.module = appController.GameController.GamingManager.State.BathyscapheModule;

            // Only the first initialization notification is needed.
            this.subscription.SafeUnsubscribe();

            this.UpdateText();
        }
        #endregion Methods
    }
}
