/*
 * Holds the bonus payload from the latest code redemption between CodesModule storing it and
 * Manager delivering and clearing it; null means nothing is pending.
 */
using TorroLor.RENRIREN.General;
using JSONNode = SimpleJSON.JSONNode;
using JSONObject = SimpleJSON.JSONObject;

namespace TorroLor.RENRIREN.Modules.Codes {
    internal class CodesState : ModuleState {
        private JSONNode pendingBonusData;

        public CodesState() {

        }

        internal JSONNode PendingBonusData {
            get {
                return this.pendingBonusData;
            }
            set {
                this.pendingBonusData = value;
            }
        }
    }
}
