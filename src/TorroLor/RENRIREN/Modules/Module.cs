/*
 * Base of the feature modules. Each derived module supplies its state and abbreviation and shares
 * the network behaviour passed in. It may also override the request, response, pause and resume
 * hooks that Manager calls on every module; these do nothing by default.
 */
using TorroLor.RENRIREN.Networking;
using JSONNode = SimpleJSON.JSONNode;

namespace TorroLor.RENRIREN.Modules {
    internal abstract class Module {
        protected INetworkBehaviour networkBehaviour;

        internal Module(INetworkBehaviour networkBehaviour) {
            this.networkBehaviour = networkBehaviour;
        }

        internal abstract string Abbrevation {
            get;
        }

        protected abstract ModuleState ModuleState {
            get;
        }

        /// <summary>
        /// Exposes the derived state through the IModuleState interface.
        /// </summary>
        internal IModuleState State {
            get {
                return this.ModuleState;
            }
        }

        internal void Activate() {
            if (!ModuleState.IsActive) {
                ModuleState.IsActive = true;
            }
        }

        internal virtual void AddParametersToServerGlobarRequestParameters(JSONNode data) { }
        internal virtual void ProcessServerGlobalResponse(JSONNode data) { }

        internal virtual void OnPauseApplication() { }
        internal virtual void OnResumeApplication() { }
    }
}
