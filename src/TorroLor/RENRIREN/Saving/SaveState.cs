/*
 * Serialized container for the list of saves. The registered savables are kept out of
 * serialization and rebuilt empty both on construction and after deserialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TorroLor.RENRIREN.Saving {
    [Serializable]
    internal class SaveState : ISaveState, IDeserializationCallback {
        private List<Save> saves = new List<Save>();
        /// <summary>
        /// Savables are runtime objects, so they are excluded from the file. BinaryFormatter skips
        /// the constructor, which is why OnDeserialization recreates this list.
        /// </summary>
        [NonSerialized]
        private List<ISavable> savables;

        internal SaveState() {
            Initialization();
            Logger.LogMessage("Save State initialized");
        }

        List<Save> ISaveState.Saves {
            get {
                return this.saves;
            }
            set {
                this.saves = value;
            }
        }

        List<ISavable> ISaveState.Savables {
            get {
                return this.savables;
            }
            set {
                this.savables = value;
            }
        }

        void ISaveState.Clean() {
            // The saves list stays null until PrepareForSaving assigns a new one.
            this.saves = null;
            Logger.LogMessage("Save State cleaned");
        }

        void IDeserializationCallback.OnDeserialization(object sender) {
            Initialization();
            Logger.LogMessage("Save State deserialized");
        }

        private void Initialization() {
            this.savables = new List<ISavable>();
        }
    }
}
