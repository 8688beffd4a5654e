/*
 * Displays the name and power of the installed bathyscaphe detail of the configured type. The unit
 * is placed either beside the value or in brackets after the name. The module comes from the app
 * controller, immediately if it is already initialized, otherwise when its completion event fires.
 * The text is refreshed on each enable.
 */
using UnityEngine;
using UnityEngine.UI;

using Zenject;

using UniRx;

using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.ViewModel.Amounts;

namespace DrasaRa.Bathyscapher.Presentation.UI
{
	public class ParameterController : MonoBehaviour
	{
		public Text parameterNameText = null;
		public Text parameterValueText = null;
		public DetailType type;
		public bool unitInValue = true;

		private BathyscapheModule module;
		private System.IDisposable subscription;


		[Inject]
		private void Inject(AppController appController)
		{
			if (appController.IsInitialized)
			{
				OnAppInitialized(appController);
				return;
			}

			subscription = appController.OnInitalizeComplete.Subscribe(OnAppInitialized);
		}

		private void OnDestroy()
		{
			RxUtils.SafeUnsubscribe(ref subscription);
		}

		private void OnEnable()
		{
			UpdateText();
		}

		private void UpdateText()
		{
			// Before initialization the module is null, and both texts are cleared.
			Detail detail = module?.Bathyscaphe.GetInstalledDetail(type);
			if (detail != null)
			{
				SetTextFromDetail(detail);
			}
			else
			{
				parameterNameText.text = string.Empty;
				parameterValueText.text = string.Empty;
			}
		}

		private void SetTextFromDetail(Detail detail)
		{
			string parameterNameTextSrt = I2.Loc.ScriptLocalization.Get(detail.ParameterName);
			string parameterValueStr = AmountUtils.ToPrettyString(detail.Power, false);
			string parameterUnitStr = I2.Loc.ScriptLocalization.Get(detail.PowerUnit);

			// With name N, value V and unit U, true gives "N" and "V U", while false gives "N (U)"
			// and "V". Everything is upper-cased except the bare value.
			if (unitInValue)
			{
				parameterNameText.text = parameterNameTextSrt.ToUpperInvariant();
				parameterValueText.text = $"{parameterValueStr} {parameterUnitStr}".ToUpperInvariant();
			}
			else
			{
				parameterNameText.text = $"{parameterNameTextSrt} ({parameterUnitStr})".ToUpperInvariant();
				parameterValueText.text = parameterValueStr;
			}
		}

		private void OnAppInitialized(AppController appController)
		{
			module = appController.GameController.GamingManager.State.BathyscapheModule;
			// Only the first completion is needed. On the immediate path from Inject the
			// subscription is still null.
			RxUtils.SafeUnsubscribe(ref subscription);
			UpdateText();
		}
	}
}
