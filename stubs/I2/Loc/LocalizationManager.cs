// Stand-in for I2 Localization's LocalizationManager and LanguageSourceData (the asset is not available here), only
// what src/I2/Loc lacks. Terms are looked up for real in the sources; a source is filled by Import_CSV from I2's
// spreadsheet text ("Key,Type,Desc,English,Russian [ru],..." with quoted fields). The first source starts with the
// built-in terms of the text resource "I2Languages" when data/ holds one. A missing term translates to null, as in
// I2. The current language follows the device language when the sources have it, else their first language.
// Right-to-left fixing is not done (the game has no right-to-left language).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        private static readonly List<LanguageSourceData> sources = new List<LanguageSourceData>();
        private static string currentLanguage;

        public static List<LanguageSourceData> Sources
        {
            get
            {
                if (sources.Count == 0)
                    UpdateSources();
                return sources;
            }
        }

        public static string CurrentLanguage
        {
            get
            {
                if (currentLanguage == null || !HasLanguage(currentLanguage))
                {
                    var languages = GetAllLanguages();
                    var system = Application.systemLanguage.ToString();
                    currentLanguage = languages.Contains(system) ? system : languages.FirstOrDefault();
                }
                return currentLanguage ?? string.Empty;
            }
            set
            {
                if (!HasLanguage(value) || value == currentLanguage)
                    return;
                currentLanguage = value;
                LocalizeAll();
            }
        }

        public static string CurrentLanguageCode
        {
            get
            {
                var language = CurrentLanguage;
                foreach (var source in Sources)
                {
                    int index = source.languages.IndexOf(language);
                    if (index >= 0)
                        return source.codes[index];
                }
                return string.Empty;
            }
        }

        public static void UpdateSources()
        {
            if (sources.Count > 0)
                return;
            var source = new LanguageSourceData();
            sources.Add(source);
            var builtIn = Resources.Load<TextAsset>("I2Languages");
            if (builtIn != null && !string.IsNullOrEmpty(builtIn.text))
                source.Import_CSV(string.Empty, builtIn.text, eSpreadsheetUpdateMode.Replace);
        }

        public static bool HasLanguage(string Language) =>
            !string.IsNullOrEmpty(Language) && Sources.Any(s => s.languages.Contains(Language));

        public static List<string> GetAllLanguages() => Sources.SelectMany(s => s.languages).Distinct().ToList();

        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true,
            bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            if (string.IsNullOrEmpty(Term))
                return null;
            string language = overrideLanguage ?? CurrentLanguage;
            foreach (var source in Sources)
            {
                var translation = source.Find(Term, language);
                if (translation != null)
                    return applyParameters ? ApplyLocalizationParams(translation, localParametersRoot) : translation;
            }
            return null;
        }

        // Re-applies every live Localize component (disabled or inactive ones wait for their OnEnable).
        public static void LocalizeAll()
        {
            foreach (var localize in Localize.Live.ToArray())
                if (localize != null)
                    localize.OnLocalize();
        }

        private static readonly Regex ParamTag = new Regex(@"\{\[#?([^\]]+)\]\}");
        private static readonly Regex PluralTag = new Regex(@"\[i2p_(Zero|One|Two|Few|Many|Plural)\]");

        // "{[NAME]}" takes the value the parameter managers on the root object give NAME (left as is when none does).
        // Plural text "[i2p_One]...[i2p_Plural]..." keeps the form the first numeric parameter asks for.
        internal static string ApplyLocalizationParams(string translation, GameObject root)
        {
            // Only the managers on root are asked in this stub, unlike I2, which also asks the
            // global parameter managers registered with LocalizationManager.
            var managers = root == null ? new ILocalizationParamsManager[0] : root.GetComponents<ILocalizationParamsManager>();
            Func<string, string> value = name => managers.Select(m => m.GetParameterValue(name)).FirstOrDefault(v => v != null);
            if (PluralTag.IsMatch(translation))
            {
                double number = 1;
                foreach (Match m in ParamTag.Matches(translation))
                    if (double.TryParse(value(m.Groups[1].Value), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                        break;
                translation = SelectPlural(translation, number);
            }
            return ParamTag.Replace(translation, m => value(m.Groups[1].Value) ?? m.Value);
        }

        /// <summary>
        /// Only Russian, Ukrainian and Belarusian get their own plural rules in this stub, and
        /// every other language takes One for exactly 1 and Plural otherwise, unlike I2, which
        /// picks plural forms by rules for each language.
        /// </summary>
        private static string SelectPlural(string translation, double number)
        {
            var forms = new Dictionary<string, string>();
            var parts = PluralTag.Split(translation);
            if (parts[0].Length > 0)
                forms["Plural"] = parts[0];
            for (int i = 1; i + 1 < parts.Length; i += 2)
                forms[parts[i]] = parts[i + 1];
            long n = (long)Math.Abs(number);
            bool whole = number == Math.Floor(number);
            string type;
            if (n == 0 && whole && forms.ContainsKey("Zero"))
                type = "Zero";
            else if (CurrentLanguageCode == "ru" || CurrentLanguageCode == "uk" || CurrentLanguageCode == "be")
                type = !whole ? "Few" : n % 10 == 1 && n % 100 != 11 ? "One"
                    : n % 10 >= 2 && n % 10 <= 4 && (n % 100 < 12 || n % 100 > 14) ? "Few" : "Many";
            else
                type = n == 1 && whole ? "One" : "Plural";
            if (forms.TryGetValue(type, out var form) || forms.TryGetValue("Plural", out form))
                return form;
            return forms.Values.First();
        }
    }

    public class LanguageSourceData
    {
        internal readonly List<string> languages = new List<string>();
        internal readonly List<string> codes = new List<string>();
        private readonly Dictionary<string, Dictionary<string, string>> terms = new Dictionary<string, Dictionary<string, string>>();

        internal string Find(string term, string language)
        {
            return terms.TryGetValue(term, out var byLanguage) && byLanguage.TryGetValue(language, out var text) ? text : null;
        }

        // The first row names the columns: Key, then optional Type and Desc, then one column per language
        // ("English" or "English [en]"). Empty cells leave the term untranslated in that language. Returns an error
        // text, empty when the import went well.
        public string Import_CSV(string Category, string CSVstring, eSpreadsheetUpdateMode UpdateMode = eSpreadsheetUpdateMode.Replace, char Separator = ',')
        {
            if (UpdateMode == eSpreadsheetUpdateMode.None)
                return string.Empty;
            var rows = ReadCSV(CSVstring ?? string.Empty, Separator);
            if (rows.Count == 0)
                return "Empty CSV";
            if (UpdateMode == eSpreadsheetUpdateMode.Replace)
            {
                terms.Clear();
                languages.Clear();
                codes.Clear();
            }
            var header = rows[0];
            var columns = new Dictionary<int, string>();
            for (int i = 1; i < header.Length; i++)
            {
                string title = header[i].Trim();
                if (title.Length == 0 || (i <= 2 && (title.Equals("Type", StringComparison.OrdinalIgnoreCase) || title.Equals("Desc", StringComparison.OrdinalIgnoreCase))))
                    continue;
                string name = title, code = null;
                int open = title.LastIndexOf('[');
                if (open > 0 && title.EndsWith("]"))
                {
                    name = title.Substring(0, open).Trim();
                    code = title.Substring(open + 1, title.Length - open - 2).Trim();
                }
                if (!languages.Contains(name))
                {
                    languages.Add(name);
                    codes.Add(code ?? CodeOf(name));
                }
                columns[i] = name;
            }
            string prefix = string.IsNullOrEmpty(Category) ? string.Empty : Category + "/";
            foreach (var row in rows.Skip(1))
            {
                if (row.Length == 0 || string.IsNullOrEmpty(row[0]))
                    continue;
                string key = prefix + row[0];
                bool exists = terms.TryGetValue(key, out var byLanguage);
                if (exists && UpdateMode == eSpreadsheetUpdateMode.AddNewTerms)
                    continue;
                if (!exists)
                    terms[key] = byLanguage = new Dictionary<string, string>();
                foreach (var column in columns)
                    if (column.Key < row.Length && row[column.Key].Length > 0)
                        byLanguage[column.Value] = row[column.Key];
            }
            return string.Empty;
        }

        private static string CodeOf(string language)
        {
            foreach (var culture in CultureInfo.GetCultures(CultureTypes.NeutralCultures))
                if (culture.EnglishName == language && culture.TwoLetterISOLanguageName.Length > 0)
                    return culture.TwoLetterISOLanguageName;
            return language;
        }

        private static List<string[]> ReadCSV(string text, char separator)
        {
            var rows = new List<string[]>();
            var row = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false, any = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c != '"')
                        cell.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"')
                        cell.Append(text[++i]);
                    else
                        quoted = false;
                }
                else if (c == '"')
                    quoted = any = true;
                else if (c == separator)
                {
                    row.Add(cell.ToString());
                    cell.Clear();
                    any = true;
                }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                        i++;
                    if (any || cell.Length > 0)
                    {
                        row.Add(cell.ToString());
                        rows.Add(row.ToArray());
                    }
                    row.Clear();
                    cell.Clear();
                    any = false;
                }
                else
                {
                    cell.Append(c);
                    any = true;
                }
            }
            if (any || cell.Length > 0)
            {
                row.Add(cell.ToString());
                rows.Add(row.ToArray());
            }
            return rows;
        }
    }
}
