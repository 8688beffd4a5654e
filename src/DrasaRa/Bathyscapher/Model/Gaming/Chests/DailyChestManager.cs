/*
 * Tracks the subscriber daily chest. It caches one chest built by ChestsProcessor.OpenChest and
 * hands it out in TakeDailyBonus while setting the next claim time, which is the only value it
 * saves. ChestIsAvalible asks the subscription module whether the feature is on, and ChestIsTaken
 * compares the current time with the stored end time.
 */
using System;
using TorroLor;
using Chronometer = TorroLor.Chronometer;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;
using DrasaRa.Bathyscapher.Model.Saving;
using SimpleJSON;
using UniRx;

namespace DrasaRa.Bathyscapher.Model.Gaming.Chests
{
	/// <summary>
	/// Holds the subscriber daily chest and its cooldown end time, in the same clock units as
	/// TorroLor.Chronometer.TimeModule.ActualTime.
	/// </summary>
	public class DailyChestManager : IEncodable
	{
		private const string timeToNextChestKey = "tm_to_nxt_chst";

		private readonly Subject<Null> onUpdateDailyChest = new Subject<Null>();
		
		private Chest.Base chestBase;
		private IProvidersRepository repository;
		private ChestsProcessor processor;

		private IChest chest;
		private long timeToNextChest;
		private long startTime;
		
		public DailyChestManager(IProvidersRepository repository, GameConfiguration gameConfiguration, JSONNode saveData, ChestsProcessor processor)
		{
			chestBase = gameConfiguration.collections.dailyChest;
			this.processor = processor;
			this.repository = repository;

			if (saveData == null)
			{
				// A fresh profile starts with an end time of 0, so ChestIsTaken is false.
				timeToNextChest = 0L;
			}
			else
			{
				InitializeFromSave(saveData);
			}
		}
		
		public IObservable<Null> OnUpdateDailyChest
		{
			get { return onUpdateDailyChest; }
		}

		public long TimeToNextChest
		{
			get { return timeToNextChest; }
		}

		public bool ChestIsTaken
		{
			// Example: an ActualTime of 1200 with an end time of 1500 reports the chest as taken.
			get { return TorroLor.Chronometer.TimeModule.ActualTime < TimeToNextChest; }
		}

		public bool ChestIsAvalible
		{
			get { return repository.ShopingProvider.SubscriptionModule.IsThisFeatureAvailable(SubscriptionFeature.DAILY_CHEST); }
		}

		public IChest Chest
		{
			get
			{
				// Created once and reused until a daily claim takes it; the next claim gets a new
				// chest and reward.
				return chest ?? (chest = processor.OpenChest(chestBase));
			}
		}

		public IChest TakeDailyBonus()
		{
			// Example: a claim at 1000 with timeBetweenChest 500 sets the end time to 1500. This
			// method checks neither ChestIsTaken nor ChestIsAvalible.
			timeToNextChest = TorroLor.Chronometer.TimeModule.ActualTime + chestBase.timeBetweenChest;
			// Listeners are notified before the chest is handed out.
			onUpdateDailyChest.OnNext(null);

			IChest takenChest = Chest;
			chest = null;
			return takenChest;
		}

		JSONNode IEncodable.ToJSON()
		{
			JSONNode res = new JSONObject();
			// Stored as a double and read back with AsLong.
			res[timeToNextChestKey] = (double)timeToNextChest;
			
			return res;
		}
		
		private void InitializeFromSave(JSONNode saveData)
		{
			timeToNextChest = saveData[timeToNextChestKey].AsLong;
		}
	}
}
