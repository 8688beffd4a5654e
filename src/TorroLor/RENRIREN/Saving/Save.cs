/*
 * Serializable pair of a key and a data string, one per savable, stored in the state file; Manager
 * keeps its JSON state under the key state.
 */
using System;

namespace TorroLor.RENRIREN.Saving {
    [Serializable]
    internal class Save {
        private string key;
        private string data;

        internal Save(string key, string data) {
            this.key = key;
            this.data = data;
        }

        internal string Key {
            get {
                return this.key;
            }
        }

        internal string Data {
            get {
                return this.data;
            }
        }
    }
}
