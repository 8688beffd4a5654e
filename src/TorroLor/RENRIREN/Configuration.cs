/*
 * Serializable so that Unity keeps these private fields as they are set in the inspector. Code
 * reads them through getter-only properties and cannot change them.
 */
using System;
using UnityEngine;

namespace TorroLor.RENRIREN
{
    /// <summary>
    /// Settings of the RENRIREN backend, set in the inspector. ApiUrl is the base of every request.
    /// </summary>
    [Serializable]
    public class Configuration
    {
        [SerializeField]
        private string apiKey;
        [SerializeField]
        private string apiUrl;
        [SerializeField]
        private string secretKey;
        [SerializeField]
        private string version;
        [SerializeField]
        private bool verboseLogging;
        [SerializeField]
        private bool versionCheckOnResume;
        [SerializeField]
        private bool forceFilesCheck;

        /// <summary>
        /// Each getter reads its serialized field on every call, so an inspector change made at run
        /// time is seen on the next read.
        /// </summary>
        public string ApiKey => apiKey;
        public string ApiUrl => apiUrl;
        public string SecretKey => secretKey;
        public string Version => version;
        public bool VerboseLogging => verboseLogging;
        public bool VersionCheckOnResume => versionCheckOnResume;
        public bool ForceFilesCheck => forceFilesCheck;
    }
}
