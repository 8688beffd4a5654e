/*
 * Shows the installed booster's parameter name, remaining work time and multiplier for the
 * bathyscaphe module. The module is fetched only after the AppController reports initialization,
 * either at once in Inject or from its completion event. The text is rebuilt then and on every
 * OnEnable. Until the module is known, or while no accelerator or booster detail is present, the
 * name text is set empty.
 */
using UnityEngine.UI;
using UnityEngine;
using Zenject;
using I2.Loc;
using UniRx;
using System;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Boosting;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Common;

namespace DrasaRa.Bathyscapher.Presentation.UI
{
    public class BoosterParameterController : MonoBehaviour
    {
        [SerializeField]
        private Text parameterNameText;
        [SerializeField]
        private Text parameterMultiplierText;
        [SerializeField]
        private Localize parameterTimeText;
        [SerializeField]
        private LocalizationParamsManager parameterTimeTextL10nParams;
        
        private BathyscapheModule module;
        /// <summary>
        /// Holds the initialization subscription until OnAppInitialized releases it.
        /// </summary>
        private IDisposable subscription;
        
        
        [Inject]
        void Inject (AppController appController)
        {
            // When the app is already initialized, the module is taken immediately. Otherwise the
            // handler waits for OnInitalizeComplete.
            if (appController.IsInitialized) {
                OnAppInitialized(appController);
            } else {
                subscription = appController.OnInitalizeComplete.Subscribe(OnAppInitialized);
            }
        }
        
        void OnDestroy ()
        {
            subscription.SafeUnsubscribe();
        }

        void OnEnable ()
        {
            // The values are not observed between enables, so each enable rebuilds them from the
            // module.
            UpdateText();
        }

        private void UpdateText ()
        {
            Accelerator accelerator = (module != null ? module.Bathyscaphe.Accelerator : null);
            Detail detail = (module != null ? module.Bathyscaphe.GetInstalledDetail(DetailType.Booster) : null);
            if (accelerator != null && detail != null) {
                parameterNameText.text = ScriptLocalization.Get(detail.ParameterName).ToUpperInvariant();
                
                float workTime = accelerator.CurrentWorkTime;
                // The cast truncates, so a multiplier of 2.7 shows as "×2, ".
                int multiplier = (int) accelerator.CurrentMultiplier;
                
                // The work time becomes a localization key plus a count. The count fills parameter
                // "0", and the key becomes the term, shown in lower case.
                var time = TimeUtils.SecondsToSecondsTimedMessage(workTime);
                parameterTimeTextL10nParams.SetParameterValue("0", "" + time.valueCount, true);
                parameterTimeText.PrimaryTermModifier = Localize.TermModification.ToLower;
                parameterTimeText.SetTerm(time.key);
                parameterMultiplierText.text = string.Format("×{0}, ", multiplier);
            }
            else
            {
                parameterNameText.text = String.Empty;
            }
        }
        
        private void OnAppInitialized (AppController appController)
        {
            module = appController.GameController.GamingManager.State.BathyscapheModule;
            
            // The module is needed only once, so the initialization subscription is released after
            // it fires.
            subscription.SafeUnsubscribe();
            UpdateText();
        }
    }
}
