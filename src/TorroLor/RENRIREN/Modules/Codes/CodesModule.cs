/*
 * Redeems a pending code query handed over by the native data adapter. The query must contain
 * code=; that marker is removed and the rest is sent to the server as the code. The action_data
 * object of the reply is kept in CodesState until Manager hands it to its bonus callback.
 */
using JSONNode = SimpleJSON.JSONNode;
using JSONObject = SimpleJSON.JSONObject;

using TorroLor.RENRIREN.General;
using TorroLor.RENRIREN.Native;
using TorroLor.RENRIREN.Networking;

namespace TorroLor.RENRIREN.Modules.Codes {
    internal class CodesModule : Module {
        private CodesState codesState;

        internal CodesModule(INetworkBehaviour networkBehaviour) : base(networkBehaviour) {
            this.codesState = new CodesState();
            // Marks the fresh state active right away.
            Activate();
            Logger.LogMessage("Codes module created.");
        }

        internal override string Abbrevation {
            get {
                return "c";
            }
        }

        protected override ModuleState ModuleState {
            get {
                return this.codesState;
            }
        }

        internal void CheckPendingQuery(Block onSuccess, FailBlock onFail = null) {
            var nativeAdapter = Manager.Instance.State.NativeDataAdapter;
            var query = nativeAdapter.PendingQuery;
            // A missing query, or one without code=, fails through onFail and sends no request.
            if (query == null) {
                Utils.Common.SafeInvoke(onFail, Utils.FailCode.EmptyPendingQuery, "There is no pending query.");
                return;
            }
            if (!query.Contains("code=")) {
                Utils.Common.SafeInvoke(onFail, Utils.FailCode.IncorrectPendingCode, "There is wrong pending code within query");
                return;
            }
            // Every code= occurrence is removed, so code=ABC12 is sent as ABC12.
            var code = query.Replace("code=", string.Empty);
            this.networkBehaviour.RequestRedeemCode(code, delegate (JSONNode data) {
                // Stored before onSuccess so that the callback can read it from CodesState.
                codesState.PendingBonusData = data["action_data"].AsObject;
                DelegateUtils.SafeInvoke(onSuccess);
            }, onFail);
        }
    }
}
