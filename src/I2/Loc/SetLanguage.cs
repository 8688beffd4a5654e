/*
 * Two components change the I2 current language: a button that applies its configured name only if
 * the manager has that language, and a dropdown that lists every language when enabled and applies
 * the chosen option's text.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace I2.Loc
{
	[AddComponentMenu("I2/Localization/SetLanguage Button")]
	public class SetLanguage : MonoBehaviour
	{
		public string _Language;
		void OnClick() { ApplyLanguage(); }
		public void ApplyLanguage()
		{
			if (LocalizationManager.HasLanguage(_Language))
				LocalizationManager.CurrentLanguage = _Language;
		}
	}


	[AddComponentMenu("I2/Localization/SetLanguage Dropdown")]
	public class SetLanguageDropdown : MonoBehaviour
	{
		void OnEnable()
		{
			var dropdownUGUI = GetComponent<Dropdown>();
			if (dropdownUGUI == null)
				return;

			string currentLanguage = LocalizationManager.CurrentLanguage;
			if (LocalizationManager.Sources.Count == 0)
				LocalizationManager.UpdateSources();
			var Languages = LocalizationManager.GetAllLanguages();

			dropdownUGUI.ClearOptions();
			dropdownUGUI.AddOptions( Languages);
			// The options are added in the same order as Languages, so the list index selects the
			// matching entry.
			dropdownUGUI.value = Languages.IndexOf( currentLanguage );

			// Removing before adding keeps a single listener however often the object is enabled.
			dropdownUGUI.onValueChanged.RemoveListener(OnValueChanged);
			dropdownUGUI.onValueChanged.AddListener(OnValueChanged);
		}

		void OnValueChanged(int index)
		{
			var dropdownUGUI = GetComponent<Dropdown>();
			if (index < 0)
			{
				index = 0;
				dropdownUGUI.value = index;
			}
			LocalizationManager.CurrentLanguage = dropdownUGUI.options[index].text;
		}
	}
}
