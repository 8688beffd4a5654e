/*
 * Turns localization terms into display strings through one shared scene object. Each lookup sets
 * a term on a Localize component, fills parameters through a LocalizationParamsManager, and reads
 * the resolved text back. Because that component and parameter manager are shared, every call
 * overwrites the term and parameters of the one before it. Lookups must therefore run one after
 * another, and each result must be copied out before the next call. A result equal to its key
 * counts as a missing translation and is logged to Crashlytics.
 */
using UnityEngine;
using I2.Loc;
using DrasaRa.Common;
using UnityEngine.UI;
using Fabric.Crashlytics;

namespace DrasaRa.Bathyscapher.Presentation.UI.Localization
{
    public class LocalizationUtils : MonoBehaviour
    {
        private static LocalizationUtils instance = null;

        /// <summary>
        /// Falls back to a scene search when Awake has not yet run, and returns null if no instance
        /// exists in the scene.
        /// </summary>
        public static LocalizationUtils Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = GameObject.FindObjectOfType<LocalizationUtils>();
                }

                return instance;
            }
        }

        public Text text;

        public Localize localize;

        public LocalizationParamsManager localizationParamsManager;

        private void Awake()
        {
            // Each awakened instance overwrites the static reference, and DontDestroyOnLoad keeps
            // that object across scene loads.
            instance = this;

            DontDestroyOnLoad(gameObject);
        }

        public string GetString(string term, bool withoutCheck = false)
        {
            // Resets the shared Text target before the new term is applied.
            text.text = null;

            localize.SetTerm(term);

            var result = localize.GetMainTargetsText();

            // Passing withoutCheck = true suppresses the Crashlytics log even when the result
            // equals the term.
            if (!withoutCheck)
            {
                CheckLocalize(term, result);
            }

            return result;
        }

        public string GetEffectDesc(int effectId, float power, float time)
        {
            // GetTimeString runs first because it sets its own term on the shared Localize. The
            // EFFECT term is set only after both parameters, so effectId 3 resolves EFFECT_3_DESC
            // with VALUE_PWR and VALUE_TIME already in place.
            string timeDesc = GetTimeString(time);

            localizationParamsManager.SetParameterValue("VALUE_PWR", power.ToString(), false);
            localizationParamsManager.SetParameterValue("VALUE_TIME", timeDesc, false);

            localize.SetTerm(string.Format("EFFECT_{0}_DESC", effectId));

            return localize.GetMainTargetsText();
        }

        public string GetLuckyWheelResourceDesc(string key, string value, string resourceNameKey)
        {
            // The resource name is resolved first and then fed in as VALUE_NAME to the outer term.
            // The order matters because both lookups use the same Localize.
            localize.SetTerm(resourceNameKey);
            var desc = localize.GetMainTargetsText();

            localizationParamsManager.SetParameterValue("VALUE", value.ToString(), false);
            localizationParamsManager.SetParameterValue("VALUE_NAME", desc, false);

            localize.SetTerm(key);

            return localize.GetMainTargetsText();
        }

        public string GetTimeString(float time)
        {
            // SecondsToTimedMessage picks a plural key and a count, and the count is passed to
            // GetPlural as the parameter named "0".
            var data = TimeUtils.SecondsToTimedMessage(time, true);
            return GetPlural(data.key, data.valueCount.ToString());
        }

        public string GetStringWithValue(string key, string value, string keyValue = "VALUE")
        {
            text.text = null;

            localizationParamsManager.SetParameterValue(keyValue, value, false);

            localize.SetTerm(key);

            var result = localize.GetMainTargetsText();

            CheckLocalize(key, result);

            return result;
        }

        public string GetPlural(string key, string value)
        {
            text.text = null;

            // Plural terms read their count from the parameter named "0".
            localizationParamsManager.SetParameterValue("0", value, false);

            localize.SetTerm(key);

            var result = localize.GetMainTargetsText();

            CheckLocalize(key, result);

            return result;
        }

        public void CheckLocalize(string inString, string outString)
        {
            // A result equal to the key is the missing-translation signal. Only a log entry is
            // written, and the key itself is still returned to the caller.
            if (inString == outString)
            {
                Crashlytics.Log(string.Format("No localization for key: {0}", inString));
            }
        }
    }
}
