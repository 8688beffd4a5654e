using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using TorroLor.GameCore.Features.Alerts;

namespace DrasaRa.Bathyscapher.Model.Alerting
{
	/// <summary>
	/// Tells the player what a bonus code gave: the hard currency (term parameter VALUE) and/or a
	/// line for the other content. One button closes it.
	/// </summary>
	public class BonusAlert : Alert
	{
		public BonusAlert(BonusAlertContent content)
			: base(AlertType.Positive, LocalizationUtils.Instance.GetString("BONUS_CODE_TITLE"), CreateMessage(content))
		{
			AddButton(LocalizationUtils.Instance.GetString("BONUS_CODE_BTN"), null);
		}

		private static string CreateMessage(BonusAlertContent content)
		{
			var localization = LocalizationUtils.Instance;
			string message = content.hardCurrency > 0 ? localization.GetStringWithValue("BONUS_CODE_HARD_CURRENCY", content.hardCurrency.ToString()) : string.Empty;
			if (content.hasOtherContent)
			{
				message += (message.Length > 0 ? "\n" : string.Empty) + localization.GetString("BONUS_CODE_OTHER_CONTENT");
			}
			return message;
		}
	}
}
