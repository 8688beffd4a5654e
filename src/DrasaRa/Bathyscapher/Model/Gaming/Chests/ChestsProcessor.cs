/*
 * Runs the ocean chest cycle. Tick counts a timer down and spawns a weighted-random chest when
 * none is shown. When the shown chest's time runs out, Tick raises OnDetachChest and then waits
 * until TryThrowChest clears the chest and restarts the countdown. Keys bought through ads or hard
 * currency open keyholes one at a time, and TakeReward pays every reward kind a chest holds,
 * throws the chest away and saves. Daily teleport and reward counters, with their reset times, are
 * loaded from and written to JSON together with the DailyChestManager state. A gold bonus gathered
 * from effects in a two-phase recalculation is passed into each chest's reward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TorroLor;
using Chronometer = TorroLor.Chronometer;
using DrasaRa.Bathyscapher.Model.Analytics;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Gaming.Chests.OpenTactics;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using DrasaRa.Bathyscapher.Model.Saving;
using DrasaRa.Common;
using SimpleJSON;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.Gaming.Chests
{
	public class ChestsProcessor : ITickable, IEncodable
	{
		private const string teleportDailyCountKey = "tlprt_dly_cnt";
		private const string rewardDailyCountKey = "bx_dly_cnt";
		private const string resetRewardTimeKey = "rst_bx_tm";
		private const string resetTeleportTimeKey = "rst_tlprt_tm";
		private const string dailyChestKey = "daily_chest";
		
		/// <summary>
		/// Written by ChestGoldAddEffect between PrepareForRecalculate and ApplyParameters; it
		/// reaches rewards once ApplyParameters copies it into goldAddValue.
		/// </summary>
		public float recalculatingGoldAddValue = 0f;
		
		private int rewardDailyCount;
		private long resetRewardTime;
		private int teleportDailyCount;
		private long resetTeleportTime;

		private readonly ReactiveProperty<Chest> chest = new ReactiveProperty<Chest>();
		private readonly Subject<Null> onDetachChest = new Subject<Null>();
		private readonly Subject<Null> onChestOpen = new Subject<Null>();
		private readonly Subject<TeleportData> onTeleportRewardReceived = new Subject<TeleportData>();
		
		private Bathyscaphe bathyscaphe;
		private ChestsCommon common;
		private IList<Keyhole.Base> keyholes;
		private Chest.Base[] chests;
		private float[] chestProbs;
		private DailyChestManager dailyChestManager;

		private IProvidersRepository repository;
		private Journey journey;
		private BathyscapheModule module;
		private ResourceFactory factory;
		private IGamingState gamingState;
		
		/// <summary>
		/// Seconds left before the next spawn or detach; a negative value means the countdown is
		/// stopped until ResetTimer runs.
		/// </summary>
		private float timer;
		/// <summary>
		/// Keyhole table for the current depth, chosen by UpdateCurrentKeyholesData; when it is
		/// null, every keyhole starts at the minimum level.
		/// </summary>
		private Keyhole.Base keyholeBase;
		private bool isRecalculate;
		private float goldAddValue;

		public ChestsProcessor(IProvidersRepository repository, GameConfiguration gameConfiguration, IGamingState gamingState, Journey journey, BathyscapheModule module, ResourceFactory factory, JSONNode save)
		{
			common = gameConfiguration.data.chestsCommon;
			keyholes = gameConfiguration.collections.keyholes;

			if (save != null)
			{
				rewardDailyCount = save[rewardDailyCountKey].AsInt;
				resetRewardTime = save[resetRewardTimeKey].AsLong;
				
				teleportDailyCount = save[teleportDailyCountKey].AsInt;
				resetTeleportTime = save[resetTeleportTimeKey].AsLong;
			}
            
			// Reads only the four counter fields loaded above, so counters from a window that has
			// passed are cleared before anything uses them.
			CheckTeleportAndBoxCount();
            
			this.repository = repository;
			this.journey = journey;
			this.module = module;
			this.factory = factory;
			this.gamingState = gamingState;
			
			// Copies the configured ocean chests into parallel arrays, so chestProbs[i] is the
			// spawn weight of chests[i] as used by GenerateNewChest.
			ChestsDataContainer oceanChests = gameConfiguration.collections.oceanChests;
			chests = new Chest.Base[oceanChests.Count];
			chestProbs = new float[chests.Length];
			int index = 0;
			foreach (var chest in oceanChests)
			{
				chests[index] = chest;
				chestProbs[index] = chest.probability;
				++index;
			}

			dailyChestManager = new DailyChestManager(repository, gameConfiguration, save != null ? save[dailyChestKey] : null, this);
			
			// Keeps keyholeBase in step with the journey depth.
			journey.OnKilometersChanged.Subscribe(UpdateCurrentKeyholesData);
			// Must stay after gamingState and common are set, because ResetTimer reads both; with
			// no chest yet, it sets a spawn delay.
			ResetTimer();
		}
		
		public IChest Chest
		{
			get { return chest.Value; }
		}

		public BathyscapheModule BathyscapheModule
		{
			get { return module; }
		}

		public int AdsPackKeysCount
		{
			get { return common.keyAdsCount; }
		}

		public int PayPackKeysCount
		{
			get { return common.keyPurchaseCount; }
		}

		public CurrencyAmount PayPackHardPrice
		{
			get { return common.keyPurchaseHardPrice; }
		}

		public IObservable<IChest> OnNewChest
		{
			// Built once and cached; it maps the same ReactiveProperty, so subscribers also
			// receive null when the chest is thrown away.
			get { return onNewChest ?? (onNewChest = chest.Select(c => c as IChest)); }
		}
		private IObservable<IChest> onNewChest;

		public IObservable<Null> OnDetachChest
		{
			get { return onDetachChest; }
		}

		public IObservable<Null> OnChestOpen
		{
			get { return onChestOpen; }
		}

		public IObservable<TeleportData> OnTeleportRewardReceived
		{
			get { return onTeleportRewardReceived; }
		}

		public int TeleportDailyCount
		{
			get { return teleportDailyCount; }
		}

		public DailyChestManager DailyChestManager
		{
			get { return dailyChestManager; }
		}

		public void Tick(float dt)
		{
			// A hard rockfall freezes the countdown without changing timer.
			if (gamingState.Rockfall.IsHardRockfall)
			{
				return;
			}
			
			if (gamingState.TotalSessionTime < common.firstAppearance)
			{
				return;
			}
			
			// A negative timer means a detach was already signalled for the shown chest; Tick
			// stays idle until TryThrowChest resets the timer, so OnDetachChest fires once per
			// chest.
			if (timer < 0f)
			{
				return;
			}

			timer -= dt;

			if (timer >= 0f)
			{
				return;
			}

			// Example: with a delay of 30 and dt of 0.5, the 61st tick takes timer to -0.5 and
			// spawns a chest, whose creation sets the timer to chestDisappearTime.
			if (Chest == null)
			{
				GenerateNewChest();
			}
			else
			{
				onDetachChest.OnNext(null);
			}
		}

		public void DestroyChest()
		{
			if (Chest != null)
			{
				// Passing the current chest means TryThrowChest always clears it.
				TryThrowChest(Chest);
			}
		}

		public void TakeAdsPack(Block onSuccess, FailBlock onFail)
		{
			repository.AdvertisementProvider.ShowRewardedVideo(AnalyticsManager.AdsSource.KeysPack, delegate
			{
				// Keys are granted in the ad success callback, so a failed ad grants nothing.
				repository.ShopingProvider.AddChestKey(AdsPackKeysCount);
				onSuccess.SafeInvoke();
			}, null, onFail);
		}
		
		public void TakeShopPack(Block onSuccess, FailBlock onFail)
		{
			repository.ShopingProvider.SpendHardCurrency(PayPackHardPrice, delegate
			{
				AnalyticsManager.Instance.PurchaseOfKeysPack();
				repository.ShopingProvider.AddChestKey(PayPackKeysCount);
				onSuccess.SafeInvoke();
			}, onFail);
		}

		public void OpenChestByAds(IChest chest, Block onSuccess = null, FailBlock onFail = null)
		{
			// Only chests flagged as ads chests can be opened by an ad; any other chest fails at
			// once.
			if (chest == null || !chest.IsAds)
			{
				onFail.SafeInvoke();
				return;
			}
			
			repository.AdvertisementProvider.ShowRewardedVideo(AnalyticsManager.AdsSource.Chest, delegate
			{
				onChestOpen.OnNext(null);
				onSuccess.SafeInvoke();
			}, null, onFail);
		}

		public void OpenKeyholeInChest(IChest inChest, int keyholeIndex, Block onChestOpened = null)
		{
			// An already open keyhole costs no key.
			if (inChest == null || inChest.IsKeyholeOpen(keyholeIndex))
			{
				return;
			}

			// One key is spent per keyhole; OnChestOpen fires when the last keyhole is opened and
			// the chest counts as open.
			repository.ShopingProvider.SpendChestKey(1, delegate
			{
				Chest targetChest = inChest as Chest;
				targetChest.OpenKeyhole(keyholeIndex);

				if (targetChest.IsOpen)
				{
					onChestOpen.OnNext(null);
					onChestOpened.SafeInvoke();
				}
			}, null);
		}

		public bool TryThrowChest(IChest chest)
		{
			// A non-null chest other than the shown one is left alone and false is returned;
			// passing null clears whatever is shown. Chests made by OpenChest or OpenChestById are
			// never the shown one.
			if (chest != null && this.Chest != chest)
			{
				return false;
			}
			
			this.chest.Value = null;
			// With Chest now null, ResetTimer picks a fresh random spawn delay.
			ResetTimer();
			return true;
		}
		
		public void ChestDrop(IChest chest)
		{
			AnalyticsManager.Instance.ChestDrop(chest);
			TryThrowChest(chest);
		}

		public void PrepareForRecalculate()
		{
			// Repeated calls during one recalculation do nothing, so gold already gathered is
			// kept.
			if (isRecalculate)
			{
				return;
			}

			isRecalculate = true;
			recalculatingGoldAddValue = 0f;
			// goldAddValue is zeroed too, so a reward created before ApplyParameters gets no gold
			// bonus.
			goldAddValue = 0f;
		}

		public void ApplyParameters()
		{
			if (!isRecalculate)
			{
				return;
			}

			isRecalculate = false;
			// Publishes the gathered sum; for example, gold effects of 0.1 and 0.25 give 0.35.
			goldAddValue = recalculatingGoldAddValue;
		}
		
		public IChest OpenChestById(int id)
		{
			ChestOpenTacticType openTactics = ChestOpenTacticType.AlwaysOpened;
			Chest.Base data = null;

			// If several configured chests share the id, the last one wins; the chest is built
			// with the AlwaysOpened tactic and the current keyhole table.
			for (int i = 0; i < chests.Length; ++i)
			{
				if (chests[i].Id == id)
				{
					data = chests[i];
				}
			}

			Chest chest = new Chest(data, keyholeBase, openTactics, common);

			return chest;
		}
		
		public IChest OpenChest(Chest.Base chestBase)
		{
			// The result is not stored in Chest, so it lives outside the spawn and detach cycle.
			var openTactics = ChestOpenTacticType.AlwaysOpened;

			Chest chest = new Chest(chestBase, keyholeBase, openTactics, common);

			return chest;
		}
		
		public void TakeReward(IChest chest, bool isNotOceanChest = false)
		{
			// Ads chests pay without their keyholes being open; any other chest must be fully
			// open.
			if (!chest.IsAds && !chest.IsOpen)
			{
				return;
			}
			
			if (!isNotOceanChest)
			{
				AnalyticsManager.Instance.ChestOpen(chest);
			}

			ChestReward reward = chest.Reward;
			
			if (reward.HasKeysReward)
			{
				repository.ShopingProvider.AddChestKey(reward.Keys);
			}
			
			if (reward.HasSoftCurrencyReward)
			{
				repository.ShopingProvider.AddSoftCurrency(reward.SoftCurrency);
			}
			
			if (reward.HasTeleportReward)
			{
				TeleportData data;
				
				// Past the daily allowance the teleport still applies, but with no extra count.
				// Example: with rewardDailyPresentCount 3 and rewardDailyCount already 3, the data
				// carries 0 and 0f.
				if (rewardDailyCount >= common.rewardDailyPresentCount)
				{
					data = new TeleportData(reward.TeleportSeconds, CurrencyAmount.zero, 0, 0f);
				}
				else
				{
					data = new TeleportData(reward.TeleportSeconds, CurrencyAmount.zero, reward.TeleportRewardCount, reward.TeleportRewardBetweenTime);
				}
				
				repository.GamingManagerProvider.ApplyTeleport(data, null);
				// Both counters rise for each teleport reward and return to 0 in
				// CheckTeleportAndBoxCount.
				++rewardDailyCount;
				++teleportDailyCount;
				onTeleportRewardReceived.OnNext(data);
			}

			if (reward.HasEffectReward)
			{
				gamingState.EffectProcessor.CreateEffect(reward.EffectId, reward.EffectPower, reward.EffectTime, reward.EffectSpace, 0);
			}

			if (reward.HasResourceReward)
			{
				module.ResourceStorage.AddResourcePack(reward.ResourcePack);
			}
			
			if (reward.HasHardCurrencyReward)
			{
				repository.ShopingProvider.AddHardCurrency(reward.HardCurrency);
			}
			
			if (reward.HasDetailReward)
			{
				module.Bathyscaphe.CraftDetailFromReward(reward);
			}

			// Clears the shown ocean chest only when this reward came from it, then asks the save
			// provider to save.
			TryThrowChest(chest);
			repository.SaveProvider.Save();
		}

		public void CreateReward(IChest iChest)
		{
			// Expects a Chest instance; the gold bonus is the last value published by
			// ApplyParameters.
			Chest chest = iChest as Chest;
			chest.CreateReward(journey, gamingState, module, factory, goldAddValue);
		}
		
		JSONNode IEncodable.ToJSON()
		{
			JSONNode res = new JSONObject();
			res[teleportDailyCountKey] = teleportDailyCount;
			// The longs are stored as doubles and read back with AsLong in the constructor; a
			// double holds whole numbers exactly up to 2^53.
			res[resetTeleportTimeKey] = (double)resetTeleportTime;
			res[rewardDailyCountKey] = rewardDailyCount;
			res[resetRewardTimeKey] = (double)resetRewardTime;
			res[dailyChestKey] = ((IEncodable)DailyChestManager).ToJSON();
			
			return res;
		}
		
		private void CheckTeleportAndBoxCount()
		{
			// Each counter window lasts 86400 units of ActualTime. Example: a reset time of 1000
			// and now 90000 give 89000, which is over the limit, so the count goes to 0 and the
			// reset time to now. A negative gap (now earlier than the stored time) also resets.
			long now = TorroLor.Chronometer.TimeModule.ActualTime;
			long time = now - resetTeleportTime;

			if (time < 0 || time > 86400L)
			{
				teleportDailyCount = 0;
				resetTeleportTime = now;
			}
			
			time = now - resetRewardTime;
			
			if (time < 0 || time > 86400L)
			{
				rewardDailyCount = 0;
				resetRewardTime = now;
			}
		}

		private void GenerateNewChest()
		{
			if (chests == null || chests.Length == 0)
			{
				return;
			}
			
			// Weighted pick over chestProbs; an out-of-range index falls back to the first chest.
			int index = RandomUtils.GetRandomIndexFromProbabilityArray(chestProbs);

			if (index < 0 || index >= chests.Length)
			{
				index = 0;
			}

			Chest.Base randomChest = chests[index];
			ChestOpenTacticType openTactics = ChestOpenTacticType.Fair;

			// Example: with hard mode on and a limit of 10, holding 11 keys gives Probabilistic,
			// while exactly 10 keys stays Fair.
			if (common.hardmodeEnabled && repository.ShopingProvider.ChestKeyCount > common.hardmodeKeyCount)
			{
				openTactics = ChestOpenTacticType.Probabilistic;
			}

			Chest chest = new Chest(randomChest, keyholeBase, openTactics, common);
			this.chest.Value = chest;

			// A chest is now set, so the timer becomes its stay time, chestDisappearTime.
			ResetTimer();
		}

		private void ResetTimer()
		{
			// Before firstAppearance the timer is held at 0, so once the session passes that time,
			// the next Tick takes it below zero and a chest spawns at once.
			if (gamingState.TotalSessionTime < common.firstAppearance)
			{
				timer = 0f;
				return;
			}
			
			if (Chest == null)
			{
				// With float arguments, UnityEngine.Random.Range returns a value from min to max
				// inclusive.
				timer = UnityEngine.Random.Range(common.minChestAppearTime, common.maxChestAppearTime);
			}
			else
			{
				timer = common.chestDisappearTime;
			}
		}
		
		private void UpdateCurrentKeyholesData(PLong kilometer)
		{
			Keyhole.Base result = null;

			// Relies on keyholes being ordered by ascending km: the last entry whose km is not
			// above the current kilometer wins. Example: entries at km 0, 100 and 500 with
			// kilometer 250 give the 100 entry. If the first entry is already deeper, the result
			// is null.
			foreach (Keyhole.Base keyhole in keyholes)
			{
				if (keyhole.km > kilometer)
				{
					break;
				}

				result = keyhole;
			}

			keyholeBase = result;
		}
	}
}
