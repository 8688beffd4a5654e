/*
 * Decides when a lucky bonus offer appears, counts down its remaining time, and applies it when
 * bought. It follows the installed bathyscaphe's detail events, and OnDetailInstalled starts the
 * first configured bonus that passes every check. Bonuses are offered in increasing id order, and
 * each at most once. Buying stores the offer id and saves before the shop call, so the pending
 * purchase survives a save and load. OfferPurchased, OfferCanceled and OfferFailed then resolve
 * it. Any change to details regenerates the active bonus's reward, because its prices depend on
 * detail state.
 */
namespace DrasaRa.Bathyscapher.Model.Gaming.LuckyBonus
{
    using DrasaRa.Bathyscapher.Model.Saving;
    using System.Collections.Generic;
    using SimpleJSON;
    using UniRx;
    using System;
    using DrasaRa.Bathyscapher.Model.Gaming.Details;
    using TorroLor;
    using DrasaRa.Bathyscapher.Model.Core.Providing;
    using DrasaRa.Bathyscapher.Model.Codes;

    public class LuckyBonusProcessor : IEncodable
    {
        private const string timeToEndKey = "tm_to_end";
        private const string idCurrentLuckyBonusKey = "id_crrt_lck_bns";
        private const string lastUnprocessedOfferIdKey = "lst_unprcsd";
        private const string userNotifiedKey = "usr_ntfd";
        private const string idLastBonusKey = "id_lst_bns";

        private BathyscapheModule bathyscapheModule;

        private IProvidersRepository repository;

        /// <summary>
        /// Id of the last bonus offered; only bonuses with a larger id are eligible, which stops an
        /// offer from repeating.
        /// </summary>
        private int idLastBonus;

        private float timeToEnd;

        /// <summary>
        /// Null whenever no bonus is active.
        /// </summary>
        private ReactiveProperty<LuckyBonus> currentLuckyBonus = new ReactiveProperty<LuckyBonus>();

        private List<LuckyBonus.Base> luckyBonuses = new List<LuckyBonus.Base>();

        /// <summary>
        /// Id of a bonus whose purchase is in progress; 0 means none.
        /// </summary>
        private int lastUnprocessedOfferId;

        /// <summary>
        /// Holds the subscriptions to the current bathyscaphe's detail events.
        /// </summary>
        private CompositeDisposable subscription = new CompositeDisposable();

        public LuckyBonusProcessor(IGamingState gamingState, IProvidersRepository repository, JSONNode save)
        {
            this.repository = repository;

            bathyscapheModule = gamingState.BathyscapheModule;

            bathyscapheModule.OnBathyscapheInstalled.Subscribe(OnBathyscapheInstalled);

            // Runs before luckyBonuses is filled and before the save is read, so this first call
            // cannot start a bonus; it only sets up the detail subscriptions.
            OnBathyscapheInstalled(gamingState.BathyscapheModule.Bathyscaphe);

            if (repository != null)
            {
                luckyBonuses.AddRange(repository.GameConfiguration.collections.luckyBonuses);
            }

            ReadSave(save);
        }

        public LuckyBonus CurrentLuckyBonus
        {
            get
            {
                return currentLuckyBonus.Value;
            }
        }

        public bool IsLuckyBonusActive
        {
            get
            {
                return currentLuckyBonus.Value != null;
            }
        }

        public float TimeToEnd
        {
            get
            {
                return timeToEnd;
            }
        }

        public IReadOnlyReactiveProperty<LuckyBonus> CurrentLuckyBonusChanged
        {
            get
            {
                return currentLuckyBonus;
            }
        }
        public bool IsUserNotified { get; set; }

        /// <summary>
        /// Reports code -1 through onFail when no bonus is active. The pending id is saved before
        /// the shop call.
        /// </summary>
        public void BuyLuckyBonus(Block onSuccess, Block onCancel, FailBlock onFail)
        {
            if (!IsLuckyBonusActive)
            {
                DelegateUtils.SafeInvoke(onFail, -1, "Lucky bonus is not active");
                return;
            }

            lastUnprocessedOfferId = CurrentLuckyBonus.BaseData.Id;

            repository.SaveProvider.Save();

            repository.ShopingProvider.BuyShopItem(CurrentLuckyBonus.BaseData.shopItemId, onSuccess, onCancel, onFail, false);
        }

        /// <summary>
        /// Teleport ticks do not use up bonus time. On expiry the bonus is cleared and the game
        /// saved; timeToEnd keeps its zero-or-negative value.
        /// </summary>
        public void Tick(float dt, bool isTeleportTick)
        {
            if (isTeleportTick)
            {
                return;
            }
            if (IsLuckyBonusActive)
            {
                timeToEnd -= dt;

                if (timeToEnd <= 0)
                {
                    currentLuckyBonus.Value = null;
                    repository.SaveProvider.Save();
                }
            }
        }

        public SimpleJSON.JSONNode ToJSON()
        {
            JSONObject node = new JSONObject();

            node[timeToEndKey] = timeToEnd;
            node[lastUnprocessedOfferIdKey] = lastUnprocessedOfferId;
            // -1 is written when no bonus is active.
            node[idCurrentLuckyBonusKey] = CurrentLuckyBonus != null ? CurrentLuckyBonus.BaseData.Id : -1;
            node[userNotifiedKey] = IsUserNotified;
            node[idLastBonusKey] = idLastBonus;

            return node;
        }

        /// <summary>
        /// Applies the pending bonus: crafts its details and grants hard currency, then clears the
        /// pending state. Nothing happens if no pending bonus can be found.
        /// </summary>
        internal void OfferPurchased()
        {
            LuckyBonus luckyBonus = FindUnprocessedBonus();

            if (luckyBonus == null)
                return;

            bathyscapheModule.Bathyscaphe.CraftPackDetails(luckyBonus.Details);

            repository.ShopingProvider.AddHardCurrency(CurrentLuckyBonus.HardCurrency);

            BonusApplied(luckyBonus);
        }

        internal void OfferCanceled()
        {
            lastUnprocessedOfferId = 0;
        }

        internal void OfferFailed()
        {
            lastUnprocessedOfferId = 0;
        }

        /// <summary>
        /// The active bonus is cleared only if it is the same instance that was applied.
        /// </summary>
        private void BonusApplied(LuckyBonus bonus)
        {
            lastUnprocessedOfferId = 0;

            if (IsLuckyBonusActive && CurrentLuckyBonus == bonus)
            {
                currentLuckyBonus.Value = null;
                timeToEnd = 0;
            }

            repository.SaveProvider.Save();
        }

        /// <summary>
        /// Disposes the subscriptions to the previous bathyscaphe before subscribing to the new
        /// one. It then checks its first installed detail, which must exist.
        /// </summary>
        private void OnBathyscapheInstalled(Bathyscaphe bathyscaphe)
        {
            if (bathyscaphe == null)
            {
                return;
            }

            foreach (var item in subscription)
            {
                item.Dispose();
            }

            bathyscaphe.OnDetailInstalled.Subscribe(OnDetailInstalled).AddTo(subscription);
            bathyscaphe.OnDetailCrafted.Subscribe(_ => { OnDetailChanged(); }).AddTo(subscription);
            bathyscaphe.OnDetailUnlock.Subscribe(_ => { OnDetailChanged(); }).AddTo(subscription);

            OnDetailInstalled(bathyscaphe.InstalledDetails[0]);
        }

        /// <summary>
        /// Regenerates the active reward because unlock and license prices change when details are
        /// crafted or unlocked.
        /// </summary>
        private void OnDetailChanged()
        {
            if (IsLuckyBonusActive)
                CurrentLuckyBonus.GenerateReward(bathyscapheModule);
        }

        /// <summary>
        /// A bonus is skipped when it is already active or meant for another bathyscaphe. It is
        /// also skipped when the detail's level is below the bonus's minimum, or when its id is not
        /// above idLastBonus. Finally, the detail's level must occur exactly once across installed
        /// and old details. Example: installed levels [3,2,2,2] with no old details make a level-3
        /// detail count once, so it qualifies. An old level-3 detail would raise the count to 2.
        /// </summary>
        private void OnDetailInstalled(Detail detail)
        {
            Bathyscaphe bathyscaphe = bathyscapheModule.Bathyscaphe;

            for (int i = 0; i < luckyBonuses.Count; i++)
            {
                if (CurrentLuckyBonus != null && CurrentLuckyBonus.BaseData.Id == luckyBonuses[i].Id)
                {
                    continue;
                }

                if (bathyscaphe.Id != luckyBonuses[i].bathyscapheId)
                {
                    continue;
                }

                if (detail.Level < luckyBonuses[i].detailLevel)
                {
                    continue;
                }

                if (idLastBonus >= luckyBonuses[i].Id)
                {
                    continue;
                }

                int sameDetail = 0;

                for (int j = 0; j < bathyscaphe.InstalledDetails.Count; j++)
                {
                    if (bathyscaphe.InstalledDetails[j].Level == detail.Level)
                    {
                        sameDetail++;
                    }
                }

                for (int j = 0; j < bathyscaphe.OldDetails.Count; j++)
                {
                    if (bathyscaphe.OldDetails[j].Level == detail.Level)
                    {
                        sameDetail++;
                    }
                }

                if (sameDetail != 1)
                {
                    continue;
                }

                // The first eligible bonus wins. Its timer is reset, and the user is marked as not
                // yet notified.
                currentLuckyBonus.Value = new LuckyBonus(luckyBonuses[i]);

                idLastBonus = currentLuckyBonus.Value.BaseData.Id;
                timeToEnd = CurrentLuckyBonus.BaseData.duration;
                IsUserNotified = false;

                repository.SaveProvider.Save();

                break;
            }

            // Also runs when no new bonus started, refreshing the reward of an existing one.
            if (IsLuckyBonusActive)
            {
                CurrentLuckyBonus.GenerateReward(bathyscapheModule);
            }
        }

        /// <summary>
        /// A restored bonus gets a newly generated reward from the current bathyscaphe, not a saved
        /// one; without a save, the defaults stay.
        /// </summary>
        private void ReadSave(JSONNode save)
        {
            if (save != null)
            {
                idLastBonus = save[idLastBonusKey].AsInt;
                timeToEnd = save[timeToEndKey].AsFloat;
                lastUnprocessedOfferId = save[lastUnprocessedOfferIdKey].AsInt;
                IsUserNotified = save[userNotifiedKey].AsBool;

                int id = save[idCurrentLuckyBonusKey].AsInt;

                for (int i = 0; i < luckyBonuses.Count; i++)
                {
                    if (luckyBonuses[i].Id == id)
                    {
                        currentLuckyBonus.Value = new LuckyBonus(luckyBonuses[i]);
                        CurrentLuckyBonus.GenerateReward(bathyscapheModule);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Prefers the active instance when its id is the pending one. Otherwise it builds a new
        /// bonus from configuration with a freshly generated reward, and returns null if no
        /// configured id matches.
        /// </summary>
        private LuckyBonus FindUnprocessedBonus()
        {
            if (IsLuckyBonusActive && lastUnprocessedOfferId == CurrentLuckyBonus.BaseData.Id)
            {
                return CurrentLuckyBonus;
            }

            LuckyBonus.Base foundBonus = null;

            for (int i = 0; i < luckyBonuses.Count; i++)
            {
                if (luckyBonuses[i].Id != lastUnprocessedOfferId)
                {
                    continue;
                }

                foundBonus = luckyBonuses[i];
                break;
            }

            if (foundBonus == null)
            {
                return null;
            }

            LuckyBonus result = new LuckyBonus(foundBonus);

            result.GenerateReward(bathyscapheModule);

            return result;
        }
    }
}
