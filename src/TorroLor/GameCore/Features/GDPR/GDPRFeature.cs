using TorroLor.GameCore.Features.RENRIREN;
using TorroLor.RENRIREN;
using SimpleJSON;

namespace TorroLor.GameCore.Features.GDPR
{
    /// <summary>
    /// Signs the player up to the privacy policy on the RENRIREN backend, with the device's country,
    /// until the backend answers signed for this player id. The game goes on after any answer, even
    /// a failed one: the sign-up is tried again at the next start.
    /// </summary>
    public sealed class GDPRFeature : Feature, ISaveable
    {
        private const string saveKey = "gdpr";
        private const string playerIdKey = "plrId";

        private GDPRFeatureConfig config;
        private string signedPlayerId;

        internal GDPRFeature(GDPRFeatureConfig config)
            : base((int)FeaturePriority.GDPR, "GDPR Feature")
        {
            this.config = config;
        }

        string ISaveable.SaveKey => saveKey;

        JSONNode ISaveable.GenerateSaveData()
        {
            var node = new JSONObject();
            node[playerIdKey] = signedPlayerId;
            return node;
        }

        void ISaveable.PrepareFromLoad(JSONNode saveData)
        {
            signedPlayerId = saveData[playerIdKey].Value;
        }

        public void CheckForGDPR(string playerId, Block onChecked)
        {
            RENRIRENFeature renriren = FeatureStorageUtils.RENRIREN(BBGC.Features);
            if (renriren == null || string.IsNullOrEmpty(playerId) || playerId == signedPlayerId)
            {
                DelegateUtils.SafeInvoke(onChecked);
                return;
            }
            renriren.SignUpPrivacyPolicy(playerId, renriren.CurrentLocale, status =>
            {
                if (status == GDPRStatus.Signed)
                {
                    signedPlayerId = playerId;
                }
                DelegateUtils.SafeInvoke(onChecked);
            }, (code, message) =>
            {
                Logger.Warning(name, $"Privacy policy sign-up failed: {code}: {message}");
                DelegateUtils.SafeInvoke(onChecked);
            });
        }

        protected override void InitProcess(FeaturesInitData initData, Block onSuccess, FailBlock onFail)
        {
            Initialized();
            DelegateUtils.SafeInvoke(onSuccess);
        }
    }
}
