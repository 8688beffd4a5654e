/*
 * Holds app-wide settings and saves them as one JSON object under its own key: audio state, app
 * version, the clans notification flag, the last notified battle ids and the message properties.
 * The constructor loads that object from the save provider. When it is absent or empty, defaults
 * apply with fresh MessagesProperties. A change to the audio state is published on
 * AudioStateChanged and asks for a save at once. The other setters change memory only and wait for
 * the next save.
 */
using UniRx;
using DrasaRa.Bathyscapher.Model.Saving;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using SimpleJSON;
using TorroLor.GameCore.Features;
using System;

namespace DrasaRa.Bathyscapher.Model.Properties {
	public class PropertiesManager : ISaveable {
		/// <summary>
		/// Saved as its int value, so reordering the members changes what stored numbers mean.
		/// </summary>
		public enum AudioState {
			AllEnabled,
			SoundOnly,
			Mute
		};

		private class SaveKeys {
			public const string saveKey = "app_prprts";
			public const string audioStateKey = "adio_stt";
			public const string appVersionKey = "app_vrsn";
			public const string clansNotifcationCompletedKey = "clns_ntf_cmpltd";
			public const string lastNotifiedStartBattleIdKey = "clns_lst_strt_bttl_id";
			public const string messagesPropertiesKey = "msgs_prp";
		}

		private IProvidersRepository repository;
		private Subject<AudioState> audioStateChanged = new Subject<AudioState>();
		private bool clansNotifcationCompleted;
		private AudioState currentAudioState;
		private MessagesProperties messagesProperties;

		public string appVersion = string.Empty;
		private long lastNotifiedStartBattleId = -1;
		private long lastNotifiedEndBattleId = -1;

		public PropertiesManager(IProvidersRepository repository) {
			this.repository = repository;

			var loadedProperties = repository.SaveProvider.GetSaveDataByKey(SaveKeys.saveKey);
			if (loadedProperties == null || loadedProperties.data.Tag == JSONNodeType.None) {
				messagesProperties = new MessagesProperties();
				return;
			}

			InitializeFromSave(loadedProperties.data);
		}

		public AudioState CurrentAudioState {
			get { return currentAudioState; }
			set {
				// Setting the same value raises no event and asks for no save.
				if (currentAudioState == value)
					return;
				currentAudioState = value;
				audioStateChanged.OnNext(currentAudioState);
				repository.SaveProvider.Save();
			}
		}

		public IObservable<AudioState> AudioStateChanged {
			get { return audioStateChanged; }
		}

		public bool ClansNotifcationCompleted {
			get { return clansNotifcationCompleted; }
			set {
				if (clansNotifcationCompleted == value)
					return;
				clansNotifcationCompleted = value;
			}
		}

		public long LastNotifiedStartBattleId {
			get { return lastNotifiedStartBattleId; }
			set {
				// Ids only move forward: with 7 stored, setting 5 or 7 keeps 7.
				if (lastNotifiedStartBattleId >= value)
					return;
				lastNotifiedStartBattleId = value;
			}
		}

		public long LastNotifiedEndBattleId {
			get { return lastNotifiedEndBattleId; }
			set {
				// Same forward-only rule as the start battle id.
				if (lastNotifiedEndBattleId >= value)
					return;
				lastNotifiedEndBattleId = value;
			}
		}

		public MessagesProperties MessagesProperties {
			get { return messagesProperties; }
		}

		SaveData ISaveable.ToSaveData() {
			return new SaveData(SaveKeys.saveKey, ToJSON());
		}

		/// <summary>
		/// Only the keys written here are restored by InitializeFromSave.
		/// </summary>
		private JSONNode ToJSON() {
			var node = new JSONObject();
			node[SaveKeys.audioStateKey] = (int) currentAudioState;
			node[SaveKeys.appVersionKey] = appVersion;
			node[SaveKeys.clansNotifcationCompletedKey] = clansNotifcationCompleted;
			node[SaveKeys.lastNotifiedStartBattleIdKey] = (float) lastNotifiedStartBattleId;
			node[SaveKeys.messagesPropertiesKey] = messagesProperties.ToJSON();
			return node;
		}

		private void InitializeFromSave(JSONNode data) {
			// A missing entry reads as 0, which is AllEnabled.
			currentAudioState = (AudioState) data[SaveKeys.audioStateKey].AsInt;
			appVersion = data[SaveKeys.appVersionKey];
			lastNotifiedStartBattleId = data[SaveKeys.lastNotifiedStartBattleIdKey].AsLong;
			audioStateChanged.OnNext(currentAudioState);
			clansNotifcationCompleted = data[SaveKeys.clansNotifcationCompletedKey].AsBool;
			// Passes the nested node on; a missing one yields default message properties.
			messagesProperties = new MessagesProperties(data[SaveKeys.messagesPropertiesKey]);
		}
	}
}
