/*
 * Pairs a save key with its JSON data and converts to and from the object with key and data
 * entries that SaveState keeps in its save array.
 */
using SimpleJSON;

namespace DrasaRa.Bathyscapher {
	public class SaveData {
		private const string keyNodeKey = "key";
		private const string dataNodeKey = "data";

		public readonly string key;
		public readonly JSONNode data;

		public SaveData(string key, JSONNode data) {
			this.key = key;
			this.data = data;
		}

		public SaveData(JSONNode node) {
			// Reverses AsJSONNode: the key as a string, the data node as stored.
			this.key = node[keyNodeKey].Value;
			this.data = node[dataNodeKey];
		}

		public JSONNode AsJSONNode() {
			var node = new JSONObject();
			node.Add(keyNodeKey, key);
			node.Add(dataNodeKey, data);
			return node;
		}
	}
}
