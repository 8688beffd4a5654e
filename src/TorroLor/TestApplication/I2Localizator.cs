/*
 * Localizator asset that looks up terms with I2 Localization through a hidden helper object. That
 * object holds an invisible Text, a Localize and a LocalizationParamsManager; it is made on the
 * first lookup and kept across scene loads. Get sets the term on Localize and reads the translated
 * text back. The count overload first sets parameter "0" to the count. ValidateLocalization
 * replaces the first source's data with CSV from the named file and re-localizes everything.
 */
using TorroLor.GameCore.Features.Localization;
using TorroLor.GameCore.Features.RENRIRENFiles;
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace TorroLor.TestApplication
{
	[CreateAssetMenu]
	public class I2Localizator : Localizator
	{
		[SerializeField]
		private string localizationFileName;

		private GameObject go;
		private Text text;
		private Localize localize;
		private LocalizationParamsManager paramsManager;

		public override string Get(string key)
		{
			TryInitialize();
			text.text = null;
			localize.SetTerm(key);
			return localize.GetMainTargetsText();
		}

		public override string Get(string key, long count)
		{
			TryInitialize();
			text.text = null;
			// The count goes into the parameter named "0", so translations must refer to it by
			// that name.
			paramsManager.SetParameterValue(0.ToString(), count.ToString());
			localize.SetTerm(key);
			return localize.GetMainTargetsText();
		}

		public void ValidateLocalization(RENRIRENFilesFeature files)
		{
			var currentLocalization = LocalizationManager.CurrentLanguage;
			LocalizationManager.Sources[0].Import_CSV(string.Empty, files.TextByName(localizationFileName), eSpreadsheetUpdateMode.Replace);
			LocalizationManager.LocalizeAll();
		}

		private void TryInitialize()
		{
			// Unity's null check also treats a destroyed object as null, so a destroyed helper is
			// made again.
			if(go != null) { return; }

			go = new GameObject(string.Format("~~{0}", name));
			DontDestroyOnLoad(go);
			text = go.AddComponent<Text>();
			// No font and a clear color keep the helper Text from ever showing.
			text.font = null;
			text.color = Color.clear;
			localize = go.AddComponent<Localize>();
			paramsManager = go.AddComponent<LocalizationParamsManager>();
		}
	}
}
