/*
 * Keeps the local player record for the game server and restores it from save in the constructor.
 * ValidatePlayer must succeed before UpdatePlayer does any work. With no saved player it registers
 * a new one on the server; with a saved one it marks it valid at once, then raises
 * OnPlayerValidated. After PostInit, each change in collected flags sets the score and resends the
 * player. ToSaveData writes the player under its key for the next launch.
 */
using TorroLor;
using TorroLor.Chronometer;
using TorroLor.GameCore;
using TorroLor.GameCore.Features;
using TorroLor.GameCore.Features.GameServer;
using TorroLor.GameServer;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Saving;
using SimpleJSON;
using System;
using UniRx;

namespace DrasaRa.Bathyscapher.Model.Players {
	public class GamePlayersManager : PlayersManager, IPostInitiable, ISaveable, IPlayerProvider {
		private class SaveKeys {
			public const string saveKey = "plrsmgr";
			public const string playerKey = "plr";
		}

		private IProvidersRepository repository;
		private GameServerFeature gameServer;
		private Subject<Null> onPlayerValidated = new Subject<Null>();
		private bool validated = false;
		private LocalGamePlayer player;
		private IDisposable subscription;

		internal GamePlayersManager(
			IProvidersRepository repository) {
			this.repository = repository;
			gameServer = BBGC.Features.GameServer();

			var saveData = repository.SaveProvider.GetSaveDataByKey(SaveKeys.saveKey);
			// A missing player entry leaves player null, so ValidatePlayer will register a new
			// one.
			if (saveData != null && saveData.data[SaveKeys.playerKey] != null) {
				player = new LocalGamePlayer(saveData.data[SaveKeys.playerKey]);
			}
		}

		public bool IsPlayerValidated { get { return validated; } }
		public LocalPlayer Player { get { return player; } }
		public IObservable<Null> OnPlayerValidated { get { return onPlayerValidated; } }

		/// <summary>
		/// Ends the flags subscription made in PostInit when the manager is collected.
		/// </summary>
		~GamePlayersManager() {
			RxUtils.SafeUnsubscribe(ref subscription);
		}

		internal void UpdatePlayer(string nickname, string icon, string country, Block onSuccess, FailBlock onFail) {
			// Returns without calling either callback, so callers get no answer before validation.
			if (!validated || player == null)
				return;

			player.UpdateNick(nickname);
			player.UpdateIcon(icon);
			player.UpdateCountry(country);
			UpdatePlayer(onSuccess, onFail);
		}

		public void UpdatePlayer(Block onSuccess = null, FailBlock onFail = null) {
			// Before validation neither callback runs; after it, a missing clock, player or shop
			// provider reports through onFail.
			if (!validated)
				return;

			if (!TimeModule.IsValid || player == null || repository == null || repository.ShopingProvider == null) {
				DelegateUtils.SafeInvoke(onFail);
				return;
			}
			
			// Weekly score, hard currency and subscription id are refreshed just before sending,
			// so the server gets current values.
			player.UpdateWeeklyScore(TimeModule.ActualTime);
			player.UpdateHardCurrency(repository.ShopingProvider.CurrentHardCurrency.value);
			player.UpdateSubscriptionId(repository.ShopingProvider.SubscriptionId);
			gameServer.Connection.UpdatePlayer(player, _ => {
				DelegateUtils.SafeInvoke(onSuccess);
            }, onFail);
		}

		internal void ValidatePlayer(Block onSuccess, FailBlock onFail) {
			if (!TimeModule.IsValid) {
				DelegateUtils.SafeInvoke(onFail);
				return;
			}
			
			var playerToRegister = player == null;
			var target = playerToRegister ? new LocalGamePlayer() : player;

			target.UpdateScore(repository.GamingManagerProvider.Journey.LocationFlagsProcessor.TotalCollectedFlags);
			target.UpdateWeeklyScore(TimeModule.ActualTime);

			if (playerToRegister) {
				// The new player is stored only after the server confirms. On failure player stays
				// null and validated stays false, so the next call tries to register again.
				gameServer.Connection.CreatePlayer(target, _ => {
					player = target;
					DelegateUtils.SafeInvoke(onSuccess);
					// onSuccess runs before validated flips, so an UpdatePlayer call made inside
					// onSuccess still returns without doing anything.
					validated = true;
					onPlayerValidated.OnNext(null);
				}, onFail);
			} else {
				DelegateUtils.SafeInvoke(onSuccess);
				validated = true;
				onPlayerValidated.OnNext(null);
			}
		}

		void IPostInitiable.PostInit() {
			subscription = repository.GamingManagerProvider.Journey.LocationFlagsProcessor.OnCollectedFlagsChange
				.Subscribe(OnPlayerScoreUpdated);
			// Sends the player at once if validation finished before post-init.
			if (validated)
				UpdatePlayer();
		}

		protected override ServerPlayer CreateInstance() {
			return new ServerPlayer();
		}

		SaveData ISaveable.ToSaveData() {
			var node = new JSONObject();
			if (player != null)
				node[SaveKeys.playerKey] = player.ToJson();
			return new SaveData(SaveKeys.saveKey, node);
		}

		/// <summary>
		/// Called on every flag count change; the resend does nothing until the player is
		/// validated.
		/// </summary>
		private void OnPlayerScoreUpdated(PInt score) {
			if (player == null)
				return;
			
			player.UpdateScore(score);
			UpdatePlayer();
		}
	}
}
