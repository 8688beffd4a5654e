/*
 * Static shortcuts to I2 translations: Get passes every option unchanged to
 * LocalizationManager.GetTranslation, and each property looks up the term spelled exactly like its
 * own name with default options, returning text in the current language.
 */
using UnityEngine;

namespace I2.Loc
{
    public static class ScriptLocalization
    {
        // These are a shortcut to the same function in LocalizationManager
        public static string Get( string Term, bool FixForRTL=true, int maxLineLengthForRTL=0, bool ignoreRTLnumbers=true, bool applyParameters=false, GameObject localParametersRoot=null, string overrideLanguage=null ) { return LocalizationManager.GetTranslation( Term, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage ); }

        public static string BOX_REWARD_SOFT_CUR_DESC { get { return Get("BOX_REWARD_SOFT_CUR_DESC"); } }
        public static string BOX_REWARD_HARD_CUR_DESC { get { return Get("BOX_REWARD_HARD_CUR_DESC"); } }
        public static string BOX_REWARD_KEYS_DESC { get { return Get("BOX_REWARD_KEYS_DESC"); } }
    }
}
