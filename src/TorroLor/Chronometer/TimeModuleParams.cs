/*
 * Inspector-set chronometer configuration: the server URL, the query parameter name for the salt,
 * the API key mixed into the answer signature, and the offline limit at or past which a resume
 * invalidates time (default 60).
 */
using UnityEngine;

namespace TorroLor.Chronometer
{
    [CreateAssetMenu(
        fileName = nameof(TimeModuleParams), 
        menuName = "TorroLor/TimeModule Params", 
        order = 2)]
    public class TimeModuleParams : ScriptableObject
    {
        [SerializeField] private string url;
        [SerializeField] private string saltKey;
        [SerializeField] private string apiKey;
        [SerializeField] private long maxOfflineTime = 60;

        internal string Url => url;
        internal string SaltKey => saltKey;
        internal string ApiKey => apiKey;
        internal long MaxOfflineTime => maxOfflineTime;
    }
}
