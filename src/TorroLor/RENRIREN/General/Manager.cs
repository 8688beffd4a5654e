/*
 * Acts as the lazily created hub of the library. Its first use builds a persistent GameObject
 * carrying the network and application behaviours, opens the SaveManager, restores the general
 * state and constructs the four feature modules. Start stores the configuration. VersionCheck then
 * sends a launch request, preceded by a first-launch request when the state asks for it, and
 * passes the server response to every module. Pause and resume calls are forwarded to the modules,
 * and a pause also writes all savables to disk. Redeemed code bonus data waits in the codes state
 * until a callback is set, then is delivered once.
 */
using System.Collections.Generic;
using TorroLor.RENRIREN.Modules;
using TorroLor.RENRIREN.Modules.Codes;
using TorroLor.RENRIREN.Modules.Files;
using TorroLor.RENRIREN.Modules.GDPR;
using TorroLor.RENRIREN.Modules.Purchasing;
using TorroLor.RENRIREN.Native;
using TorroLor.RENRIREN.Networking;
using TorroLor.RENRIREN.Saving;
using JSON = SimpleJSON.JSON;
using JSONNode = SimpleJSON.JSONNode;
using JSONObject = SimpleJSON.JSONObject;
using UnityEngine;

namespace TorroLor.RENRIREN.General {
    public class Manager : ISavable, IApplicationManager {
        private static Manager instance;
        /// <summary>
        /// Set once the launch request has finished, whether it succeeded or failed. Until then,
        /// resuming the application does not repeat the version check.
        /// </summary>
        private bool isLaunchProcessed;

        private State state;
        private INetworkBehaviour networkBehaviour;
        private ApplicationBehaviour applicationBehaviour;
        private SaveManager saveManager;

        private FilesModule filesModule;
        private PurchasesModule purchasesModule;
        private CodesModule codesModule;
        private GDPRModule gdprModule;

        /// <summary>
        /// Receiver for redeemed bonus data. While it is null, pending data stays in CodesState.
        /// </summary>
        private Block<JSONNode> bonusDataCallback;

        private static string kStateName = "state";
        private static string kGameObjectName = "RENRIREN";

        /// <summary>
        /// Order matters here. The behaviours must exist before LoadState because the modules are
        /// built with the network behaviour. The SaveManager must exist before LoadState because
        /// the saved general state is read from it. Clean runs only after every read, since it
        /// drops the loaded saves.
        /// </summary>
        internal Manager() {
            Logger.LogMessage("Manager initializing...");
            SetupBehaviours();

            saveManager = new SaveManager();
            // Registering here makes ToSave part of every later SaveState call.
            saveManager.AddSavable(this);

            LoadState();
            saveManager.Clean();
            Logger.LogMessage("Manager initialized.");
        }

        internal static Manager Instance {
            get {
                // The first access runs the whole constructor, including disk reads and GameObject
                // creation.
                return instance ?? (instance = new Manager());
            }
        }
        

        internal IState State {
            get {
                return this.state;
            }
        }
        
        internal FilesModule FilesModule {
            get {
                return this.filesModule;
            }
        }

        internal FilesState FilesState {
            get {
                // Uses as, so this yields null if the files module's state is of another type.
                return this.filesModule.State as FilesState;
            }
        }

        internal PurchasesModule PurchasesModule {
            get {
                return this.purchasesModule;
            }
        }

        internal CodesModule CodesModule {
            get {
                return this.codesModule;
            }
        }

        internal CodesState CodesState {
            get {
                // Like FilesState, this is null when the codes module's state is not a CodesState.
                return this.codesModule.State as CodesState;
            }
        }

        internal GDPRModule GDPRModule {
            get {
                return this.gdprModule;
            }
        }

        internal Block<JSONNode> BonusDataCallback {
            set {
                // Setting the callback immediately tries to redeem a pending query, so data that
                // was waiting before the callback existed is still delivered.
                this.bonusDataCallback = value;
                CheckPendingBonusData();
            }
        }

        internal void Start(Configuration configuration) {
            // ProcessLaunchStuff and resume handling read flags from this configuration, so Start
            // is expected before VersionCheck.
            this.state.Configuration = configuration;
            Logger.LogMessage("Starting with configured API key.");
        }
        
        internal void VersionCheck(Block onSuccess, FailBlock onFail) {
            // On a first launch, the first-launch request runs before the regular launch request;
            // otherwise only the regular one is sent.
            if (this.state.FirstLaunch) {
                ProcessFirstLaunchStuff(onSuccess, onFail);
            } else {
                ProcessLaunchStuff(onSuccess, onFail);
            }
        }

        internal void SaveStates() {
            this.saveManager.SaveState();
        }

        internal void SignUpPrivacyPolicy(string playerId, string countryCode, Block<GDPRStatus> onSuccess, FailBlock onFail) {
            gdprModule.ProcessPrivacyPolicySignUp(playerId, countryCode, onSuccess, onFail);
        }

        void IApplicationManager.OnPauseApplication() {
            Logger.LogMessage("Pause Application");
            foreach (Module module in this.state.Modules) {
                module.OnPauseApplication();
            }
            // The state is written on every pause through all registered savables.
            this.saveManager.SaveState();
        }

        void IApplicationManager.OnResumeApplication() {
            Logger.LogMessage("Resume Application");
            foreach (Module module in this.state.Modules) {
                module.OnResumeApplication();
            }
            // Repeats the version check with no callbacks, but only after the launch request has
            // completed at least once and when the configuration asks for it. The results then
            // reach only the modules and the state.
            if (this.isLaunchProcessed && this.state.Configuration.VersionCheckOnResume) {
                VersionCheck(null, null);
            }
            // Runs on every resume, so while a callback is set a pending query is retried each
            // time the app returns.
            CheckPendingBonusData();
        }

        Save ISavable.ToSave() {
            // The general state is stored as a JSON string under the key state, the same key
            // LoadState looks up.
            return new Save(kStateName, this.state.EncodeData().ToString());
        }

        private void CheckPendingBonusData() {
            // Without a callback nothing is redeemed, leaving any pending query for a later
            // attempt.
            if (bonusDataCallback == null) {
                return;
            }
            // A failed redeem is ignored here, because no fail handler is passed.
            CodesModule.CheckPendingQuery(() => {
                if (CodesState.PendingBonusData != null) {
                    DelegateUtils.SafeInvoke(bonusDataCallback, CodesState.PendingBonusData);
                    // Clearing after the invoke delivers each redeemed payload only once.
                    CodesState.PendingBonusData = null;
                }
            });
        }

        private void SetupBehaviours () {
            GameObject gameObject = new GameObject(kGameObjectName);
            // Keeps the behaviours alive across scene loads.
            Object.DontDestroyOnLoad(gameObject);
            this.networkBehaviour = gameObject.AddComponent<NetworkBehaviour>();
            this.applicationBehaviour = gameObject.AddComponent<ApplicationBehaviour>();
            // Hands this manager to the behaviour as its IApplicationManager.
            this.applicationBehaviour.ApplicationManager = this;
        }

        private void ProcessFirstLaunchStuff(Block onSuccess, FailBlock onFail) {
            Logger.LogMessage("Processing first launch stuff...");
            // The flag is cleared before the request is sent. A failed first-launch request is
            // therefore not retried on the next VersionCheck, which goes straight to the regular
            // launch.
            state.FirstLaunch = false;
            networkBehaviour.RequestFirstLaunch((data) => {
                Logger.LogMessage("First launch processed.");
                this.ProcessLaunchStuff(onSuccess, onFail);
            }, (errorCode, message) => {
                Logger.LogError(errorCode, message);
                DelegateUtils.SafeInvoke(onFail, errorCode, message);
            });
        }
        
        private void ProcessLaunchStuff(Block onSuccess, FailBlock onFail) {
            Logger.LogMessage("Processing launch stuff...");
            JSONObject requestData = new JSONObject();
            // Flags are sent as strings: first is 1 while FirstSave is set, and force_files is 1
            // when the configuration forces a files check.
            if (state.FirstSave) {
                requestData.Add("first", "1");
            }
            if (state.Configuration.ForceFilesCheck) {
                requestData.Add("force_files", "1");
            }
            // Each module, in the order built by LoadModules, may add its own parameters to the
            // shared request object.
            foreach (Module module in state.Modules) {
                module.AddParametersToServerGlobarRequestParameters(requestData);
            }
            
            networkBehaviour.RequestVersionCheck(requestData, delegate (JSONNode data) {
                if (state.FirstSave) {
                    state.FirstSave = false;
                }

                Logger.LogRequest("version/check", data);
                // AsObject yields null when q is missing or not an object; ProcessAdditionalInfo
                // and the check below both handle that null.
                JSONObject additionalInfo = data["q"].AsObject;
                ProcessAdditionalInfo(additionalInfo);
                
                foreach (Module module in state.Modules) {
                    // When runtime replacement is allowed, the files module receives the success
                    // and fail callbacks and completes the check itself, so onSuccess is not
                    // invoked below. Every other module only processes the response.
                    if (FilesState.IsRuntimeReplaceAllowed && module == filesModule) {
                        filesModule.ForceVersionCheckForServerData(data, onSuccess, onFail);
                    } else {
                        module.ProcessServerGlobalResponse(data);
                    }
                }

                if (!FilesState.IsRuntimeReplaceAllowed) {
                    DelegateUtils.SafeInvoke(onSuccess);
                }
                
                if (additionalInfo != null) {
                    bool sendAdditionalInfo = additionalInfo["need_appinfo"].AsBool;
                    if (sendAdditionalInfo) {
                        SendAppAdditionalInfo();
                    }
                }
                
                // Set on both the success path and the failure path, which enables the resume-time
                // check.
                this.isLaunchProcessed = true;
            }, delegate (long errorCode, string message) {
                Logger.LogError(errorCode, message);
                DelegateUtils.SafeInvoke(onFail, errorCode, message);
                this.isLaunchProcessed = true;
            });
        }

        private void ProcessAdditionalInfo(JSONNode info) {
            if (info == null) {
                return;
            }
            Logger.LogMessage("Processing additional info.");
            // Copies the server flags into the general state on every launch response that carries
            // q.
            state.NeedForceUpdate = info["need_forced_update"].AsBool;
            state.RatingEnabled = info["show_rating"].AsBool;
            state.DayXTimestamp = info["time_rating_reset"].AsLong;
            state.IsProduction = info["is_prod"].AsBool;
            state.UseLocalFiles = info["use_local_files"].AsBool;
        }

        private void SendAppAdditionalInfo() {
            Logger.LogMessage("Sending additional app info");
            JSONObject data = new JSONObject();
            // The payload is an empty object, and failures are only logged through
            // Logger.LogError.
            networkBehaviour.SendAdditionalAppInfo(data, delegate {
                Logger.LogMessage("Additional App Info sended");
            }, Logger.LogError);
        }

        private void LoadState() {
            Logger.LogMessage("Loading General State");
            Save save = saveManager.GetSave(kStateName);
            if (save != null) {
                this.state = new State(JSON.Parse(save.Data));
            } else {
                this.state = new State(null);
            }

            // Any SDKVersion other than 1 is set to 1, and the modules are then built with no
            // SaveManager passed to the factory. For example, a state saved with SDKVersion 0
            // becomes 1 and its modules are built that way.
            bool forceCreation = (this.state.SDKVersion != 1);
            if (forceCreation) {
                this.state.SDKVersion = 1;
            }

            LoadModules(forceCreation);
            Logger.LogMessage("General State loaded");
        }

        private void LoadModules(bool forceCreation) {
            Logger.LogMessage("Loading modules...");
            ModulesFactory factory = new ModulesFactory(forceCreation ? null : this.saveManager);
            List<Module> modules = new List<Module>(ModulesFactory.modulesCount);

            // Creation order fixes the order of state.Modules, which is the order in which modules
            // receive launch parameters, responses and pause and resume calls.
            this.filesModule = factory.CreateFileModule(networkBehaviour);
            modules.Add(this.filesModule);

            this.purchasesModule = factory.CreatePurchasesModule(networkBehaviour);
            modules.Add(this.purchasesModule);

            this.codesModule = factory.CreateCodesModule(networkBehaviour);
            modules.Add(this.codesModule);
            
            this.gdprModule = factory.CreateGDPRModule(networkBehaviour);
            modules.Add(this.gdprModule);

            this.state.Modules = modules;
            Logger.LogMessage("Modules loaded.");
        }
    }
}
