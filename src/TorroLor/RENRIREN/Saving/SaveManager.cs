/*
 * Persists every registered ISavable into one binary state file in the storage directory. The file
 * is read once on construction, its saves are looked up by key, and Clean then drops them.
 * SaveState asks each savable for a Save, writes the collection to a temporary file and swaps it
 * in. A write that throws part-way therefore leaves the previous file in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace TorroLor.RENRIREN.Saving {
    internal class SaveManager {

        private static string kStateFileName = "state.dic";

        private ISaveState state;

        private string stateFile;
        private string stateTempFile;

        internal SaveManager() {
            Logger.LogMessage("SaveManager initializing ...");
            LoadState();
            Logger.LogMessage("SaveManager initialized.");
        }

        /// <summary>
        /// The path is built on first use from Core's storage directory and cached.
        /// </summary>
        private string StateFile {
            get {
                if (stateFile == null) {
                    stateFile = string.Format("{0}/{1}", Core.Instance.StorageDirectory, kStateFileName);
                }
                return stateFile;
            }
        }

        private string StateTempFile {
            get {
                if (stateTempFile == null) {
                    stateTempFile = string.Format("{0}.tmp", StateFile);
                }
                return stateTempFile;
            }
        }

        internal Save GetSave(string key) {
            // Linear search: the first save with a matching key wins, and the result is null when
            // none match. It is only usable before Clean, which sets the list to null.
            foreach (Save save in state.Saves) {
                if (key.Equals(save.Key)) {
                    return save;
                }
            }
            return null;
        }
        
        internal void AddSavable(ISavable savable) {
            state.Savables.Add(savable);
        }

        internal void SaveState() {
            Logger.LogMessage("Trying to save state");
            PrepareForSaving();
            BinaryFormatter bf = new BinaryFormatter();
            // Serializes into the temp file first. File.Replace then swaps it over the existing
            // state file without keeping a backup, and Move is used when no file exists yet.
            using (StreamWriter file = File.CreateText(StateTempFile)) {
                bf.Serialize(file.BaseStream, state);
                file.Flush();
            }
            if (File.Exists(StateFile)) {
                File.Replace(StateTempFile, StateFile, null);
            } else {
                File.Move(StateTempFile, StateFile);
            }
            Logger.LogMessage("State saved");
        }

        internal void Clean() {
            state.Clean();
        }

        private void PrepareForSaving() {
            List<Save> saves = new List<Save>();
            foreach(ISavable savable in state.Savables) {
                Save save = savable.ToSave();
                // Savables that return null are left out of the file.
                if (save != null) {
                    saves.Add(save);
                }
            }
            state.Saves = saves;
        }

        private void LoadState() {
            Logger.LogMessage("Trying to load state file...");
            if (File.Exists(StateFile)) {
                BinaryFormatter bf = new BinaryFormatter();
                // The binder rejects any type other than the ones listed in SaveStateBinder. A
                // deserialization failure is not caught here and reaches the caller.
                bf.Binder = new SaveStateBinder();
                using (FileStream file = new FileStream(StateFile, FileMode.Open)) {
                    this.state = bf.Deserialize(file) as ISaveState;
                    Logger.LogMessage("State file successfully loaded");
                }
            } else {
                this.state = new SaveState();
                Logger.LogMessage("Can't find state file. New state created");
            }
        }

        private sealed class SaveStateBinder : SerializationBinder {
            public override Type BindToType(string assemblyName, string typeName) {
                Type type = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
                // Type names are resolved together with their assembly, and only SaveState, Save,
                // List<Save> and Save[] are accepted; anything else throws and aborts loading.
                if (type == typeof(SaveState) || type == typeof(Save) || type == typeof(List<Save>) || type == typeof(Save[])) {
                    return type;
                }
                throw new SerializationException("Unexpected type in state file: " + typeName);
            }
        }
    }
}
