/*
 * Base state of a module, holding the active flag and encoding it under the key active. Derived
 * states override DecodeData and EncodeData to add their own fields.
 */
using TorroLor.RENRIREN.Saving;
using JSONNode = SimpleJSON.JSONNode;
using JSONObject = SimpleJSON.JSONObject;

namespace TorroLor.RENRIREN.Modules {
    internal abstract class ModuleState : IModuleState, IEncodable {
        private static string kActive = "active";

        protected bool isActive;

        protected ModuleState() {

        }

        internal bool IsActive {
            get {
                return this.isActive;
            }
            set {
                this.isActive = value;
            }
        }

        /// <summary>
        /// Through IModuleState the flag is read-only; only internal code can change it.
        /// </summary>
        bool IModuleState.IsActive {
            get {
                return this.IsActive;
            }
        }

        public virtual void DecodeData(JSONNode data) {
            // Null or JSON-null data leaves the current flag unchanged.
            if (data == null || data.IsNull) return;
            this.isActive = data[kActive].AsBool;
        }

        public virtual JSONNode EncodeData() {
            JSONObject data = new JSONObject();
            data.Add(kActive, this.isActive);
            return data;
        }
    }
}
