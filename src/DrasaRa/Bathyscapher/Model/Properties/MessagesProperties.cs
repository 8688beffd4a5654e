/*
 * Records which craft and licence notices have been shown: lists of integer ids for details and
 * two flags for the bathyscaphe. It round-trips through JSON. ToJSON writes each list as an array
 * of id strings and each flag as a boolean. The JSONNode constructor starts from the defaults and
 * reads the same four keys back.
 */
using System.Collections.Generic;
using DrasaRa.Bathyscapher.Model.Saving;
using SimpleJSON;
using System.Linq;

namespace DrasaRa.Bathyscapher.Model.Properties {
	public class MessagesProperties : IEncodable {
		public List<int> detailsCraftShowed = new List<int>();
		public List<int> detailsLicenceShowed = new List<int>();
		public bool bathyscapheCraftShowed;
		public bool bathyscapheLicenceShowed;

		private string detailsCraftShowedKey = "dt_crft_swd";
		private string detailsLicenceShowedKey = "dt_lcn_swd";
		private string bathyscapheCraftShowedKey = "bt_crft_swd";
		private string bathyscapheLicenceShowedKey = "bt_lcn_swd";

		public MessagesProperties() {
			this.bathyscapheCraftShowed = false;
			this.bathyscapheLicenceShowed = false;
		}

		public MessagesProperties(JSONNode saveData) : this() {
			// A null or empty node keeps empty lists and false flags.
			if (saveData == null || saveData.Tag == JSONNodeType.None)
				return;

			ParseDetailsFromJSON(saveData[detailsCraftShowedKey].Children, detailsCraftShowed);
			ParseDetailsFromJSON(saveData[detailsLicenceShowedKey].Children, detailsLicenceShowed);

			this.bathyscapheCraftShowed = saveData[bathyscapheCraftShowedKey].AsBool;
			this.bathyscapheLicenceShowed = saveData[bathyscapheLicenceShowedKey].AsBool;
		}

		private void ParseDetailsFromJSON(IEnumerable<JSONNode> nodes, List<int> list) {
			foreach (var item in nodes) {
				// Parses the strings ToJSON wrote, so "12" reads back as 12.
				list.Add(item.AsInt);
			}
		}

		public JSONNode ToJSON() {
			var node = new JSONObject();

			// Ids are written as strings; ParseDetailsFromJSON reads them back with AsInt.
			node[detailsCraftShowedKey] = detailsCraftShowed.Select(id => id.ToString()).ToJSONArray();
			node[detailsLicenceShowedKey] = detailsLicenceShowed.Select(id => id.ToString()).ToJSONArray();

			node[bathyscapheCraftShowedKey] = bathyscapheCraftShowed;
			node[bathyscapheLicenceShowedKey] = bathyscapheLicenceShowed;
			return node;
		}
	}
}
