/*
 * Persists the game and every ISaveable feature as one JSON document, both to a hashed local file
 * and, while a cloud session is active, to the cloud. InitProcess collects the saveables, starts
 * the cloud helper, checks the cached player id against the cloud account and then loads state, so
 * saveables can get their data before the feature reports initialized. Save writes through a
 * backup file before swapping it in. A loaded game node waits in gameSave until GetSave takes it.
 * Changes of connection status are announced through OnConnectionStatusChanged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TorroLor.GameCore.AppEvents;
using TorroLor.GameCore.Features.Alerts;
using TorroLor.GameCore.Features.Chronometer;
using TorroLor.GameCore.Features.CoreDefaults;
using TorroLor.GameCore.Features.Localization;
using TorroLor.Utils;
using SimpleJSON;
using UnityEngine;

namespace TorroLor.GameCore.Features.Save
{
    public class SaveFeature : Feature, IAppResumeListener, IAppEventPriority
    {
        private const string gameKey = "gm";
        private const string featuresKey = "ftrs";
        private const string playerIdKey = "plrId";
        private const string fileName = "main.state";
        private const string backupName = "main.state.backup";
        private const string salt = "SAVE_SALT_PLACEHOLDER";

        private string filePath;
        /// <summary>
        /// Resolved once through the Android files directory and cached in the field; later reads
        /// reuse that path.
        /// </summary>
        private string FilePath => filePath ?? (filePath = $"{GetAndroidDataPath()}/{fileName}");

        private string backupPath;
        private string BackupPath => backupPath ?? (backupPath = $"{GetAndroidDataPath()}/{backupName}");

        private List<ISaveable> saveables = new List<ISaveable>();
        private CoreDefaultsFeature core;
        private ChronometerFeature chronometer;
        private IAppEvents appEvents;
        private SaveFeatureConfig config;

        private JSONNode gameSave;
        /// <summary>
        /// Hands out the game node read by the last load. With the default argument it also drops
        /// that node, so a second call returns null until another load fills it again.
        /// </summary>
        public JSONNode GetSave(bool clearSave = true)
        {
            JSONNode sv = gameSave;
            if (clearSave)
            {
                gameSave = null;
            }
            return sv;
        }

        public SaveState SaveState { get; private set; }


        private SaveConnectionStatus _connectionStatus;
        public SaveConnectionStatus ConnectionStatus
        {
            get
            {
                return _connectionStatus;
            }
            private set
            {
                // The event fires only when the value actually changes, so a check that arrives at
                // the same status raises nothing.
                if (_connectionStatus != value)
                {
                    _connectionStatus = value;
                    DelegateUtils.SafeInvoke(OnConnectionStatusChanged);
                }
            }
        }

        public event Block OnConnectionStatusChanged;

        public void Save()
        {
            // Both guards return before any file is touched, so the previous save stays as it is;
            // only a missing adapter is logged.
            if (core.GameAdapter == null)
            {
                Logger.Warning(name, "Connect GameAdapter to BBGC before use saving!");
                return;
            }
            if (!chronometer.IsValid)
            {
                return;
            }
            string state = GenerateState();
            string encodedState = state.ToBase64();
            // The hash covers the Base64 text plus both salts, so LoadState can check it before
            // decoding anything.
            string md5 = GetSaveMD5(encodedState);
            using (var stream = System.IO.File.CreateText(BackupPath))
            {
                // Hash and payload are written back to back with no separator; LoadState splits
                // them by reading the first 32 characters as the hash.
                stream.Write(md5);
                stream.Write(encodedState);
                stream.Flush();
            }
            // The full save goes to the backup path first and only then replaces, or becomes, the
            // main file, so a write that fails partway leaves the previous main file in place.
            if (System.IO.File.Exists(FilePath))
            {
                System.IO.File.Replace(BackupPath, FilePath, null);
            }
            else
            {
                System.IO.File.Move(BackupPath, FilePath);
            }
            // The cloud gets the plain JSON, not the Base64 text, and only after the local file
            // has been swapped in.
            CloudSave(state);
        }

        internal SaveFeature(IAppEvents appEvents, SaveFeatureConfig config) : base(18, "Save Feature")
        {
            this.appEvents = appEvents;
            this.config = config;
        }

        /// <summary>
        /// Read by the app-event comparer to order this listener among the other resume listeners.
        /// </summary>
        int IAppEventPriority.Priority => -9;

        void IAppResumeListener.OnAppResumed()
        {
            if (SaveCloudHelper.CloudActive)
            {
                // SetConnectionStatus can only change the status to NotConnected, when the cloud
                // has gone inactive; resuming never marks the player Connected.
                SaveCloudHelper.CheckPlayerConnection(new Block(SetConnectionStatus));
            }
        }

        private void SetConnectionStatus()
        {
            if (!SaveCloudHelper.CloudActive)
            {
                ConnectionStatus = SaveConnectionStatus.NotConnected;
            }
        }

        protected override void InitProcess(FeaturesInitData initData, Block onSuccess, FailBlock onFail)
        {
            core = FeatureStorageUtils.CoreDefaults(BBGC.Features);
            chronometer = FeatureStorageUtils.Chronometer(BBGC.Features);
            // Each feature that implements ISaveable is collected in AllFeatures order, the order
            // GenerateState writes them and ReadState restores them.
            foreach (Feature feature in BBGC.Features.AllFeatures)
            {
                if (feature is ISaveable saveable)
                {
                    saveables.Add(saveable);
                }
            }

            SaveCloudHelper.Init(() =>
            {
                Debug.Log("SaveCloudHelper Init success");
                SetupPlayerPref(initData, onSuccess, onFail);
            }, () =>
            {
                Debug.Log("SaveCloudHelper Init failed");
                // A failed cloud init still ends in success: the status becomes NotConnected and
                // state is loaded without the account check.
                ConnectionStatus = SaveConnectionStatus.NotConnected;
                FinishInit(onSuccess);
            });
        }

        private void FinishInit(Block onSuccess)
        {
            appEvents.AddAppResumeListener(this);
            LoadState(() =>
            {
                Initialized();
                DelegateUtils.SafeInvoke(onSuccess);
            });
        }

        /// <summary>
        /// Compares the id cached at the last cloud save with the current cloud id, and returns
        /// false only when both are non-empty and differ. For example cached "a" and cloud "b" give
        /// InvalidAccount and false. An empty cached id gives Connected or NotConnected depending
        /// on the cloud id, and an empty cloud id gives NotConnected.
        /// </summary>
        private bool CheckPlayerIdentifier()
        {
            string playerCachedId = PlayerPrefs.GetString(playerIdKey, null);
            string playerCloudId = SaveCloudHelper.PlayerId;
            if (string.IsNullOrEmpty(playerCachedId))
            {
                if (string.IsNullOrEmpty(playerCloudId))
                {
                    ConnectionStatus = SaveConnectionStatus.NotConnected;
                }
                else
                {
                    ConnectionStatus = SaveConnectionStatus.Connected;
                }
                return true;
            }
            if (string.IsNullOrEmpty(playerCloudId))
            {
                ConnectionStatus = SaveConnectionStatus.NotConnected;
                return true;
            }
            if (string.Equals(playerCachedId, playerCloudId))
            {
                ConnectionStatus = SaveConnectionStatus.Connected;
                return true;
            }
            ConnectionStatus = SaveConnectionStatus.InvalidAccount;
            return false;
        }

        private void SetupPlayerPref(FeaturesInitData initData, Block onSuccess, FailBlock onFail)
        {
            if (CheckPlayerIdentifier())
            {
                FinishInit(onSuccess);
            }
            else
            {
                // The init callbacks stay pending until the player answers the alert.
                ShowResetProgressAlert(initData, onSuccess, onFail);
            }
        }

        private void ShowResetProgressAlert(FeaturesInitData initData, Block onSuccess, FailBlock onFail)
        {
            var localization = BBGC.Features.GetFeature<LocalizationFeature>();
            var alerts = BBGC.Features.GetFeature<AlertsFeature>();
            alerts.AddAlert(new YesNoAlert(
                AlertType.Destructive,
                localization.Get("BBGC_WRONG_ACCOUNT_ALERT_HEADER"),
                localization.Get("BBGC_WRONG_ACCOUNT_ALERT_MESSAGE"),
                localization.Get("BBGC_WRONG_ACCOUNT_ALERT_ACTION"),
                localization.Get("BBGC_WRONG_ACCOUNT_ALERT_CLOSE"),
                () =>
                {
                    // Accepting wipes the cached id and both save files, then runs InitProcess
                    // again; with no local file left, LoadState falls back to the cloud copy.
                    PlayerPrefs.SetString(playerIdKey, null);
                    if (System.IO.File.Exists(FilePath))
                    {
                        System.IO.File.Delete(FilePath);
                    }
                    if (System.IO.File.Exists(BackupPath))
                    {
                        System.IO.File.Delete(BackupPath);
                    }
                    InitProcess(initData, onSuccess, onFail);
                },
                () =>
                {
                    // Declining quits the application, so init never completes.
                    Application.Quit();
                }));
        }

        private void CloudSave(string state)
        {
            if (SaveCloudHelper.CloudActive)
            {
                SaveCloudHelper.Save(state);
                // The player id stored here is what CheckPlayerIdentifier compares against on the
                // next start.
                PlayerPrefs.SetString(playerIdKey, SaveCloudHelper.PlayerId);
            }
        }

        private void LoadState(Block onComplete)
        {
            // With no local file the cloud copy is used. A non-empty result is read as plain JSON
            // with no hash check, while an empty result or a failed load both end as NotFinded.
            if (!System.IO.File.Exists(FilePath))
            {
                SaveCloudHelper.Load((cloudSave) =>
                {
                    if (cloudSave != null && cloudSave.Length > 0)
                    {
                        ReadState(cloudSave);
                        SaveState = SaveState.Valid;
                    }
                    else
                    {
                        SaveState = SaveState.NotFinded;
                    }
                    DelegateUtils.SafeInvoke(onComplete);
                }, () =>
                {
                    SaveState = SaveState.NotFinded;
                    DelegateUtils.SafeInvoke(onComplete);
                });
                return;
            }
            string hash;
            string encodedState;
            using (var stream = System.IO.File.OpenText(FilePath))
            {
                // ReadBlock fills at most 32 characters; a file shorter than that leaves '\0'
                // characters in the hash and an empty encoded state.
                char[] buffer = new char[32];
                stream.ReadBlock(buffer, 0, buffer.Length);
                hash = new string(buffer);
                encodedState = stream.ReadToEnd();
            }
            if (!ValidateSave(encodedState, hash))
            {
                // A hash mismatch sets Corrupted but still completes, so init reports success with
                // nothing read and gameSave left as it was.
                SaveState = SaveState.Corrupted;
                DelegateUtils.SafeInvoke(onComplete);
                return;
            }
            string state = encodedState.FromBase64();
            ReadState(state);
            SaveState = SaveState.Valid;
            DelegateUtils.SafeInvoke(onComplete);
        }

        private string GenerateState()
        {
            JSONObject root = new JSONObject();
            root[gameKey] = core.GameAdapter.ToJson();
            JSONObject features = new JSONObject();
            root[featuresKey] = features;
            for (int i = 0; i < saveables.Count; i++)
            {
                // Each saveable supplies its own key; two saveables with the same SaveKey would
                // leave only the later one's data.
                features[saveables[i].SaveKey] = saveables[i].GenerateSaveData();
            }
            return root.ToString();
        }

        private void ReadState(string state)
        {
            if (state == null)
            {
                return;
            }
            var root = JSON.Parse(state);
            var features = root[featuresKey];
            foreach (ISaveable saveable in saveables)
            {
                var featureNode = features[saveable.SaveKey];
                // A missing key gives a node tagged None, so a saveable absent from the save is
                // skipped and keeps its current data rather than getting an empty node.
                if (featureNode.Tag == JSONNodeType.None)
                {
                    continue;
                }
                saveable.PrepareFromLoad(featureNode);
            }
            gameSave = root[gameKey];
        }

        private bool ValidateSave(string input, string inMd5)
        {
            string outMd5 = GetSaveMD5(input);
            return string.Equals(outMd5, inMd5, StringComparison.InvariantCulture);
        }

        /// <summary>
        /// Changing either the constant salt or the configured salt makes every existing local save
        /// fail validation and load as Corrupted.
        /// </summary>
        private string GetSaveMD5(string input)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(input)
                .Append(salt)
                .Append(config.Salt);
            return Security.GetMD5Hash(builder.ToString(), Security.MD5Format.upper);
        }
        
        /// <summary>
        /// Uses Unity's Java bridge to ask the current Android activity for its internal files
        /// directory, then disposes each Java reference it created.
        /// </summary>
        private string GetAndroidDataPath()
        {
            AndroidJavaClass unity3DClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activityObject = unity3DClass.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject folderObj = activityObject.Call<AndroidJavaObject>("getFilesDir");
            String path = folderObj.Call<String>("getAbsolutePath");
            unity3DClass.Dispose();
            activityObject.Dispose();
            folderObj.Dispose();
            return path;
        }
    }
}
