/*
 * Gives LocalPlayer internal setters so code in this assembly, such as GamePlayersManager, can
 * change nick, icon, country, score, hard currency and subscription id. The constructors make a
 * blank player, copy another one, or restore one from saved JSON.
 */
using DrasaRa.Bathyscapher.Model.Saving;
using TorroLor.GameServer;
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Players {
	public class LocalGamePlayer : LocalPlayer {
		public LocalGamePlayer() { }
		public LocalGamePlayer(LocalGamePlayer other) : base(other) { }
		public LocalGamePlayer(JSONNode save) : base(save) { }

		internal void UpdateNick(string value) {
			Nick = value;
		}

		internal void UpdateIcon(string value) {
			Icon = value;
		}

		internal void UpdateCountry(string value) {
			Country = value;
		}

		internal void UpdateScore(double value) {
			Score = value;
		}

		internal void UpdateHardCurrency(double value) {
			HardCurrency = value;
		}

		internal void UpdateSubscriptionId(string value) {
			SubscriptionId = value;
		}
	}
}
