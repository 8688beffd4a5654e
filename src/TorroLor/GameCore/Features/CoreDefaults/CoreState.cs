using System;
using UnityEngine;
using SimpleJSON;

namespace TorroLor.GameCore.Features.CoreDefaults
{
    internal class CoreState
    {
        private const string versionFormat     = "{0} ({1})";
        private const string sessionCountKey   = "sncnt";
        private const string startVersionKey   = "strt_vrsn";

        internal long       saveTime     = 0L;
        internal PLong      sessionCount = 1L;
        internal string     startVersion = string.Empty;

        internal JSONNode ToJson()
        {
            return new JSONObject()
            {
                [sessionCountKey] = sessionCount.ToString(), // sessions count
                [startVersionKey] = startVersion
            };
        }

        internal void FromJson(JSONNode json)
        {
            if (json == null || json.Tag == JSONNodeType.None)
            {
                SetVersion();
                return;
            }

            startVersion = json[startVersionKey].Value;
            if (String.IsNullOrEmpty(startVersion))
            {
                SetVersion();
            }
            sessionCount = PLong.Parse(json[sessionCountKey].Value);
        }

        private void SetVersion()
        {
            startVersion = String.Format(versionFormat, Application.version,
#if UNITY_STANDALONE
                "PC"
#elif UNITY_ANDROID
                "Android"
#elif UNITY_WP8
                "WinPhone8"
#elif UNITY_IOS
                "iPhone"
#elif UNITY_PS3
                "PS3"                
#elif UNITY_XBOX360
                "XBOX360"                
#elif UNITY_WEBPLAYER
                "Webplayer"                
#else
                "UnknownPlatform"
#endif
            );
        }
    }
}
