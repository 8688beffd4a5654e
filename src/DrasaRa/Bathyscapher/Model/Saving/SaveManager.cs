/*
 * Coordinates saving. The constructor reads the stored save through SaveFeature into SaveState,
 * and other managers fetch their loaded entries by key with GetSaveDataByKey. ToJson has SaveState
 * encode every registered saveable and stamp the save time. Save does nothing until PostInit marks
 * the state initialized, or while any save blocker is registered. Tick counts down the autosave
 * timer and calls TryToSave, which skips when the last save was too recent.
 */
using System.Collections.Generic;
using TorroLor;
using TorroLor.Chronometer;
using TorroLor.GameCore;
using TorroLor.GameCore.Features;
using TorroLor.GameCore.Features.Save;
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Saving {
	public class SaveManager : ISaveProvider, ITickable, IPostInitiable {
		// if time since the last save < this param -> TryToSave() skips saving
		const long minResaveTime = 60;
		/// <summary>
		/// Autosave interval, counted down by each Tick's dt.
		/// </summary>
		const float autoSaveTime = 300;

		private SaveFeature saveFeature;

		private SaveState state = new SaveState();

		public SaveManager() {
			saveFeature = BBGC.Features.GetFeature<SaveFeature>();
			var searlizedData = saveFeature.GetSave(true);
			if (searlizedData != null) {
				state.ReadData(searlizedData);
			}
		}

		private bool SaveEnabled { get { return state != null && state.saveBlockers.Count == 0; } }

		/// <summary>
		/// prevSessionTime stays -1 when no save was read.
		/// </summary>
		public bool IsFirstLaunch { get { return state.prevSessionTime < 0; } }

		public long PrevSessionTime { get { return state.prevSessionTime; } }

		public long SaveTime { get { return state.saveTime; } }

		public float TimeBetweenSessions { get { return TimeModule.ActualTime - (PLong)state.prevSessionTime; } }

		public float TimeFromLastSave { get { return TimeModule.ActualTime - state.saveTime; } }

		public void TryToSave() {
			var time = TimeModule.ActualTime;
			// saveTime changes only when the state is encoded. With saveTime 1000, a call at 1030
			// is skipped (30 < 60). At 1060 it saves. Before any save, saveTime is -1, so the
			// check passes.
			if (time - state.saveTime < minResaveTime) {
				return;
			}
			Save();
		}

		public void Save() {
			if (!state.initialized || !SaveEnabled)
				return;
			saveFeature.Save();
		}

		public void SetSaveables(List<ISaveable> saveable) {
			// The list is replaced, not merged; null leaves no saveables.
			state.saveables.Clear();
			if (saveable == null) {
				return;
			}
			state.saveables.AddRange(saveable);
		}

		public void Unload() {
			// Later key lookups return null once the loaded data is cleared.
			state.loaded.Clear();
		}

		internal JSONNode ToJson() {
			return ((IEncodable)state).ToJSON();
		}

		void IPostInitiable.PostInit() {
			state.initialized = true;
			state.autosaveTimer = autoSaveTime;
		}

		void ITickable.Tick(float dt) {
			if (!state.initialized)
				return;
			state.autosaveTimer -= dt;
			if (state.autosaveTimer < 0f) {
				TryToSave();
				// The timer restarts even when TryToSave skipped, so the next try comes a full
				// interval later.
				state.autosaveTimer = autoSaveTime;
			}
		}

		SaveData ISaveProvider.GetSaveDataByKey(string key) {
			if (key == null)
				return null;
			// Linear search; the first entry with a matching key wins.
			for (int i = 0; i < state.loaded.Count; i++) {
				var data = state.loaded[i];
				if (key.Equals(data.key)) {
					return data;
				}
			}
			return null;
		}

		bool ISaveProvider.RegisterSaveBlocker(object blocker) {
			if (state == null || blocker == null)
				return false;
			// The set ignores a duplicate and returns false for it; unregistering once removes it.
			return state.saveBlockers.Add(blocker);
		}

		bool ISaveProvider.UnregisterSaveBlocker(object blocker) {
			if (state == null || blocker == null)
				return false;
			return state.saveBlockers.Remove(blocker);
		}
	}

	/// <summary>
	/// Holds the saving bookkeeping: flags, timers, loaded entries, saveables and blockers. It also
	/// encodes to and decodes from the top-level save object with time, version and save array.
	/// </summary>
	public class SaveState : IEncodable {
		const int saveVersion = 1;

		const string timeKey = "time";
		const string versionKey = "version";
		const string saveKey = "save";

		public bool initialized = false;
		public PInt currentVersion = new PInt(saveVersion);
		public PLong prevSessionTime = -1;
		public PInt prevSaveVersion;
		public float autosaveTimer;
		public long saveTime = -1;

		public List<SaveData> loaded = new List<SaveData>();
		public List<ISaveable> saveables = new List<ISaveable>();
		public HashSet<object> saveBlockers = new HashSet<object>();

		public SaveState() {}

		JSONNode IEncodable.ToJSON() {
			var json = new JSONObject();
			// Encoding doubles as the save timestamp that TryToSave and TimeFromLastSave use.
			saveTime = TimeModule.ActualTime;
			json[timeKey] = ((PLong)saveTime).ToString();
			json[versionKey] = currentVersion.ToString();
			var savesArr = new JSONArray();
			json.Add(saveKey, savesArr);
			// Entries follow the order of the saveables list, each as a key and data pair.
			foreach (var saveable in saveables) {
				var saveData = saveable.ToSaveData();
				savesArr.Add(saveData.AsJSONNode());
			}
			return json;
		}

		public void ReadData(JSONNode data) {
			var savesArr = data[saveKey].AsArray;
			prevSessionTime = PLong.Parse(data[timeKey].Value);
			prevSaveVersion = PInt.Parse(data[versionKey].Value);
			for (int i = 0; i < savesArr.Count; i++) {
				loaded.Add(new SaveData(savesArr[i]));
			}
		}
	}
}
