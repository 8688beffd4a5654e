// Stand-in for I2 Localization's Localize and LocalizationParamsManager components (not available here).
// Localize writes its term's translation into the Text on its object, with the parameters "{[NAME]}" of the
// LocalizationParamsManager on that object filled in and its PrimaryTermModifier applied. A term without a
// translation shows the term itself (LocalizationUtils.CheckLocalize takes text == term as "not localised").
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        public enum TermModification
        {
            DontModify,
            ToUpper,
            ToLower
        }

        internal static readonly HashSet<Localize> Live = new HashSet<Localize>();

        [SerializeField] private string mTerm = string.Empty;
        public TermModification PrimaryTermModifier = TermModification.DontModify;
        [NonSerialized] private string mainTranslation;

        public string Term
        {
            get => mTerm;
            set => SetTerm(value);
        }

        private void Awake()
        {
            Live.Add(this);
        }

        private void OnEnable()
        {
            OnLocalize();
        }

        private void OnDestroy()
        {
            Live.Remove(this);
        }

        // A null or empty term keeps the current one; the text is localised again even when the component is off.
        public void SetTerm(string primary)
        {
            if (!string.IsNullOrEmpty(primary))
                mTerm = primary;
            OnLocalize(true);
        }

        public void OnLocalize(bool Force = false)
        {
            if (!Force && (!enabled || !gameObject.activeInHierarchy))
                return;
            if (string.IsNullOrEmpty(mTerm))
                return;
            string translation = LocalizationManager.GetTranslation(mTerm, true, 0, true, true, gameObject) ?? mTerm;
            if (PrimaryTermModifier == TermModification.ToUpper)
                translation = translation.ToUpperInvariant();
            else if (PrimaryTermModifier == TermModification.ToLower)
                translation = translation.ToLowerInvariant();
            mainTranslation = translation;
            var text = GetComponent<Text>();
            if (text != null)
                text.text = translation;
        }

        public string GetMainTargetsText()
        {
            var text = GetComponent<Text>();
            return text != null ? text.text : mainTranslation;
        }
    }

    public class LocalizationParamsManager : MonoBehaviour, ILocalizationParamsManager
    {
        [Serializable]
        public struct ParamValue
        {
            public string Name;
            public string Value;
        }

        public List<ParamValue> _Params = new List<ParamValue>();

        public string GetParameterValue(string ParamName)
        {
            foreach (var param in _Params)
                if (param.Name == ParamName)
                    return param.Value;
            return null;
        }

        // With localize the Localize on this object is applied again at once.
        public void SetParameterValue(string ParamName, string ParamValue, bool localize = true)
        {
            int index = _Params.FindIndex(p => p.Name == ParamName);
            var value = new LocalizationParamsManager.ParamValue { Name = ParamName, Value = ParamValue };
            if (index < 0)
                _Params.Add(value);
            else
                _Params[index] = value;
            if (localize)
            {
                var target = GetComponent<Localize>();
                if (target != null)
                    target.OnLocalize(true);
            }
        }
    }
}
