/*
 * Identifies a downloaded files set by number and group, encodes both as JSON under number and
 * group, and derives the directories the set lives in. Each setter rebuilds the paths, so once set
 * they follow the current pair.
 */
using TorroLor.RENRIREN.Saving;

using JSONNode = SimpleJSON.JSONNode;
using JSONObject = SimpleJSON.JSONObject;

namespace TorroLor.RENRIREN.Modules {
    internal class FilesVersion: IEncodable {
        private static string kNumber = "number";
        private static string kGroup = "group";

        private int number;
        private int group;
        private string baseDirectory;
        private string resourceDirectory;

        /// <summary>
        /// With null or JSON-null data nothing is decoded, which leaves the pair at 0 and 0 and
        /// both directories null.
        /// </summary>
        internal FilesVersion(JSONNode data) {
            DecodeData(data);
        }

        internal FilesVersion(int number, int group) {
            // Number is assigned first, so the intermediate path uses group 0 until Group replaces
            // it.
            this.Number = number;
            this.Group = group;
        }

        internal int Number {
            get {
                return this.number;
            }
            private set {
                this.number = value;
                UpdateResourceDirectory();
            }
        }

        internal int Group {
            get {
                return this.group;
            }
            private set {
                this.group = value;
                UpdateResourceDirectory();
            }
        }

        internal string BaseDirectory {
            get {
                return this.baseDirectory;
            }
            private set {
                this.baseDirectory = value;
            }
        }

        internal string ResourceDirectory {
            get {
                return this.resourceDirectory;
            }
            private set {
                this.resourceDirectory = value;
            }
        }

        public void DecodeData(JSONNode data) {
            if (data == null || data.IsNull) return;
            this.Number = data[kNumber].AsInt;
            this.Group = data[kGroup].AsInt;
        }

        public JSONNode EncodeData() {
            JSONObject data = new JSONObject();
            data.Add(kNumber, this.Number);
            data.Add(kGroup, this.Group);
            return data;
        }

        /// <summary>
        /// Returns true when this number is higher or the groups differ in either direction. For
        /// example, 3/1 against 2/1 is true, 2/4 against 3/1 is true, and 2/1 against 3/1 is false.
        /// </summary>
        internal bool IsNewerThenVersion(FilesVersion version) {
            if (this.Number > version.Number)
                return true;

            if (this.Group != version.Group)
                return true;

            return false;
        }

        internal bool EqualVersion(FilesVersion version) {
            if (group != version.group || number != version.number)
                return false;

            return true;
        }

        private void UpdateResourceDirectory() {
            // With storage directory /data, number 3 and group 2, this gives /data/files/3_2 and
            // /data/files/3_2/Resources.
            this.BaseDirectory = string.Format("{0}/files/{1}_{2}", Core.Instance.StorageDirectory, Number, group);
            this.ResourceDirectory = string.Format("{0}/Resources", BaseDirectory);
        }
    }
}
