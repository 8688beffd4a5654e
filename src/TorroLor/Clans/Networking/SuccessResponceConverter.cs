/*
 * Reduces a response to NetworkSuccessAnswer.Success or NotSuccess by reading, as a boolean, the
 * field named by the key given at construction. The conversion itself always succeeds, so a false
 * flag is reported as NotSuccess rather than as a failed conversion.
 */
using TorroLor.Clans.Model;
using TorroLor.GameCore.Networking;
using SimpleJSON;

// ReSharper disable once CheckNamespace
namespace TorroLor.Clans.Networking
{
    internal class SuccessResponceConverter : DataConverter<NetworkSuccessAnswer>
    {
        private string key;
        
        internal SuccessResponceConverter(Block<NetworkSuccessAnswer> onConvert, string key) : base(onConvert, null, null)
        {
            this.key = key;
        }

        protected override bool Convert(ref NetworkSuccessAnswer instance, JSONNode data)
        {
            bool success = data[key].AsBool;
            if (success)
            {
                instance = NetworkSuccessAnswer.Success;
            }
            else
            {
                instance = NetworkSuccessAnswer.NotSuccess;
            }
            return true;
        }
    }
}
