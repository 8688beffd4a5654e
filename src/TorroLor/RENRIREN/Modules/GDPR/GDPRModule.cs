using TorroLor.RENRIREN.Networking;
using JSONNode = SimpleJSON.JSONNode;

namespace TorroLor.RENRIREN.Modules.GDPR
{
    /// <summary>
    /// Signs the player up to the privacy policy on the server. Nothing of it is saved.
    /// </summary>
    internal class GDPRModule : Module
    {
        private sealed class GDPRState : ModuleState
        {
        }

        private GDPRState gdprState = new GDPRState();

        internal GDPRModule(INetworkBehaviour networkBehaviour) : base(networkBehaviour)
        {
            Activate();
            Logger.LogMessage("GDPR module created.");
        }

        internal override string Abbrevation => "g";

        protected override ModuleState ModuleState => gdprState;

        /// <summary>
        /// The answer's "signed" flag gives the status; network failures go straight to onFail.
        /// </summary>
        internal void ProcessPrivacyPolicySignUp(string playerId, string countryCode, Block<GDPRStatus> onSuccess, FailBlock onFail)
        {
            networkBehaviour.RequestPrivacyPolicyAgreement(playerId, countryCode, delegate (JSONNode data) {
                DelegateUtils.SafeInvoke(onSuccess, data["signed"].AsBool ? GDPRStatus.Signed : GDPRStatus.NotSigned);
            }, onFail);
        }
    }
}
