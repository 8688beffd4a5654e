using SimpleJSON;
using UnityEngine.Networking;

namespace TorroLor.GameCore.Features.BBGames
{
    /// <summary>
    /// Downloads the data of the maker's other games (cross promotion) in the background; the start
    /// does not wait for it, and a failed download leaves the data empty.
    /// </summary>
    public sealed class BBGamesFeature : Feature
    {
        private string dataUrl;

        internal BBGamesFeature(string dataUrl)
            : base((int)FeaturePriority.CysaNia, "BBGames Feature")
        {
            this.dataUrl = dataUrl;
        }

        internal JSONNode Data { get; private set; }

        protected override void InitProcess(FeaturesInitData initData, Block onSuccess, FailBlock onFail)
        {
            if (!string.IsNullOrEmpty(dataUrl))
            {
                var request = UnityWebRequest.Get(dataUrl);
                request.SendWebRequest().completed += _ =>
                {
                    if (!request.isNetworkError && !request.isHttpError)
                    {
                        Data = JSON.Parse(request.downloadHandler.text);
                    }
                    else
                    {
                        Logger.Warning(name, $"Games data not loaded: {request.error}");
                    }
                    request.Dispose();
                };
            }
            Initialized();
            DelegateUtils.SafeInvoke(onSuccess);
        }
    }
}
