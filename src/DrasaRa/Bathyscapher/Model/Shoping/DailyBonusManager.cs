/*
 * Tracks a daily reward streak: an index into DailyBonusData.reward and the time the last bonus
 * was taken, both saved as strings. TimeToNextBonus works out when the next reward opens.
 * CheckDailyBonus resets the streak once a further full interval has passed. TakeDailyBonus grants
 * the current day's reward as hard currency, advances the index and raises both events.
 */
using System;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Saving;
using SimpleJSON;
using UniRx;
using TorroLor;
using TorroLor.Chronometer;

namespace DrasaRa.Bathyscapher.Model.Shoping {
	public class DailyBonusManager : IEncodable {

		private const string lastDayTakeDailyBonusKey = "lst_dy_tk";
		private const string numberOfActiveDaysOfDailyBonusKey = "nmbr_of_actv_ds";

		private PLong lastDayTakeDailyBonus;
		private PInt numberOfActiveDays;

		private long startTime;

		private IProvidersRepository repository;

		private Subject<Null> onUpdateDailyBonus = new Subject<Null>();
		private Subject<Null> onTakeDailyBonus = new Subject<Null>();

		public DailyBonusManager(DailyBonusData dailyBonusData, IProvidersRepository repository, JSONNode saveData) {
			this.DailyBonusData = dailyBonusData;
			// Set before the reset, because ResetDailyBonus calls the save provider.
			this.repository = repository;

			if (saveData == null)
				ResetDailyBonus();
			else
				InitializeFromSave(saveData);

			CheckDailyBonus();
		}

		public DailyBonusData DailyBonusData { get; private set; }

		public int NumberOfActiveDays { get { return numberOfActiveDays; } }

		public IObservable<Null> OnUpdateDailyBonus { get { return onUpdateDailyBonus; } }

		public IObservable<Null> OnTakeDailyBonus { get { return onTakeDailyBonus; } }

		public bool BonusIsTaken() {
			CheckDailyBonus();
			return TimeModule.ActualTime < TimeToNextBonus();
		}

		public void CheckDailyBonus() {
			// With an interval of 100 and the last take at 1000, the next bonus opens at 1100.
			// After 1200 the streak is lost and reset.
			var playerLostTheDailyBonus = TimeToNextBonus() + DailyBonusData.timeBetweenBonuses;
			if (TimeModule.ActualTime > playerLostTheDailyBonus) {
				ResetDailyBonus();
			}
		}

		public void TakeDailyBonus() {
			// BonusIsTaken runs CheckDailyBonus first, so a lapsed streak restarts at day 0 before
			// the reward is chosen.
			if (BonusIsTaken())
				return;

			var dailyBonus = (CurrencyAmount) DailyBonusData.reward[numberOfActiveDays.Value];
			var numberOfActiveDaysDailyBonus = numberOfActiveDays.Value + 1;
			// Wraps around: with 7 rewards, index 6 goes back to 0.
			numberOfActiveDaysDailyBonus %= DailyBonusData.reward.Length;

			numberOfActiveDays = numberOfActiveDaysDailyBonus;

			lastDayTakeDailyBonus = (PLong) TimeModule.ActualTime;
			repository.ShopingProvider.AddHardCurrency(dailyBonus);

			onTakeDailyBonus.OnNext(null);
			onUpdateDailyBonus.OnNext(null);
		}

		public void ResetDailyBonus() {
			numberOfActiveDays = 0;
			// Zero means nothing taken; TimeToNextBonus then returns startTime, so the reward is
			// available right away.
			lastDayTakeDailyBonus = 0;

			startTime = TimeModule.ActualTime;

			// Saves at once and tells listeners the streak restarted.
			repository.SaveProvider.Save();
			onUpdateDailyBonus.OnNext(null);
		}

		public long TimeToNextBonus() {
			if (lastDayTakeDailyBonus == 0)
				return startTime;

			return lastDayTakeDailyBonus.Value + DailyBonusData.timeBetweenBonuses;
		}

		JSONNode IEncodable.ToJSON() {
			return new JSONObject() {
				[lastDayTakeDailyBonusKey] = lastDayTakeDailyBonus.ToString(),
				[numberOfActiveDaysOfDailyBonusKey] = numberOfActiveDays.ToString()
			};
		}

		private void InitializeFromSave(JSONNode saveData) {
			lastDayTakeDailyBonus = PLong.Parse(saveData[lastDayTakeDailyBonusKey].Value);
			numberOfActiveDays = PInt.Parse(saveData[numberOfActiveDaysOfDailyBonusKey].Value);
		}
	}
}
