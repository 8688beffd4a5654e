/*
 * Activates, times, sells and persists timed bathyscaphe offers. Each installed bathyscaphe's
 * detail-install events go to OnDetailInstalled, which picks the first configured offer whose
 * detail level was just reached by exactly that detail. Tick counts the offer's time down and
 * clears it at zero. BuyOffer records the offer id in lastUnprocessedOfferId and saves before
 * calling the shop. OfferPurchased, OfferCanceled and OfferFailed then consume or reset that id,
 * so a purchase finished after a restart can still be applied. ToJSON and ReadSave round-trip the
 * timer, pending id, notification flag and active offer id.
 */
using TorroLor;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.Model.Saving;
using SimpleJSON;
using System.Collections.Generic;
using UniRx;

namespace DrasaRa.Bathyscapher.Model.Gaming.BathyscapheOffer
{
    public class BathyscapheOfferProcessor : IEncodable
    {
        /// <summary>
        /// Short keys of the save object; ToJSON and ReadSave must use the same ones.
        /// </summary>
        private const string timeToEndKey = "tte";
        private const string activeOfferKey = "act_off";
        private const string lastUnprocessedOfferIdKey = "lst_unprcsd";
        private const string userNotifiedKey = "usr_ntfd";

        private BathyscapheModule bathyscapheModule;
        private IProvidersRepository repository;
        private float timeToEnd;
        /// <summary>
        /// Id of the offer whose purchase is in flight; 0 means none is pending.
        /// </summary>
        private int lastUnprocessedOfferId;
        /// <summary>
        /// Reactive so views can watch OnActiveOfferChanged; null means no offer is active.
        /// </summary>
        private ReactiveProperty<BathyscapheOffer> activeOffer = new ReactiveProperty<BathyscapheOffer>();
        private List<BathyscapheOffer.Base> offersBaseData = new List<BathyscapheOffer.Base>();

        private CompositeDisposable subscription;

        public BathyscapheOfferProcessor(IGamingState gamingState, IProvidersRepository repository, JSONNode save)
        {
            this.repository = repository;
            bathyscapheModule = gamingState.BathyscapheModule;
            // The subscription and the immediate call run before offersBaseData is filled and the
            // save is read. With an empty list, this first evaluation cannot activate an offer.
            bathyscapheModule.OnBathyscapheInstalled.Subscribe(OnBathyscapheInstalled);
            OnBathyscapheInstalled(gamingState.BathyscapheModule.Bathyscaphe);
            if (repository != null)
            {
                offersBaseData.AddRange(repository.GameConfiguration.collections.bathyscapheOffers);
            }
            // ReadSave runs after offersBaseData is filled, because restoring the active offer
            // looks its id up in that list.
            ReadSave(save);
        }

        public BathyscapheOffer ActiveOffer
        {
            get
            {
                return activeOffer.Value;
            }
            private set
            {
                activeOffer.Value = value;
            }
        }

        public bool HasActiveOffer
        {
            get
            {
                return activeOffer.Value != null;
            }
        }

        public float TimeToEnd
        {
            get
            {
                return timeToEnd;
            }
        }

        public IReadOnlyReactiveProperty<BathyscapheOffer> OnActiveOfferChanged
        {
            get
            {
                return activeOffer;
            }
        }

        public bool IsUserNotified { get; set; }

        public void BuyOffer(Block onSuccess, Block onCancel, FailBlock onFail)
        {
            if (!HasActiveOffer)
            {
                DelegateUtils.SafeInvoke(onFail, -1L, "No active offer");
                return;
            }

            // The id is stored and saved before the shop call. If the game stops mid-purchase,
            // FindUnprocessedOffer can still rebuild the offer on the next run.
            lastUnprocessedOfferId = ActiveOffer.BaseData.Id;
            repository.SaveProvider.Save();
            repository.ShopingProvider.BuyShopItem(ActiveOffer.BaseData.shopItemId, onSuccess, onCancel, onFail, false);
        }

        public void Tick(float dt, bool isTeleportTick)
        {
            // Teleport ticks do not consume the offer's remaining time.
            if (isTeleportTick)
            {
                return;
            }

            if (!HasActiveOffer)
            {
                return;
            }

            // For example, with 0.5 left and dt 0.7, timeToEnd becomes -0.2 and the offer is
            // cleared. The negative value is kept and saved as is.
            timeToEnd -= dt;
            if (timeToEnd > 0)
            {
                return;
            }

            activeOffer.Value = null;
            repository.SaveProvider.Save();
        }

        /// <summary>
        /// [IEncodable] Метод для сохранения в файл сейва.
        /// </summary>
        public JSONNode ToJSON()
        {
            var result = new JSONObject();
            result[timeToEndKey] = timeToEnd;
            result[lastUnprocessedOfferIdKey] = lastUnprocessedOfferId;
            result[userNotifiedKey] = IsUserNotified;

            // The active id is written only when an offer exists; ReadSave detects its absence by
            // the None tag.
            if (ActiveOffer != null)
            {
                result[activeOfferKey] = ActiveOffer.BaseData.Id;
            }

            return result;
        }

        private void OfferApplied(BathyscapheOffer offer)
        {
            lastUnprocessedOfferId = 0;
            // FindUnprocessedOffer returns the ActiveOffer instance only when the ids match. A
            // rebuilt offer is a different instance, so applying it leaves the current active
            // offer running.
            if (HasActiveOffer && ActiveOffer == offer)
            {
                activeOffer.Value = null;
                timeToEnd = 0;
            }
            repository.SaveProvider.Save();
        }

        private void OnBathyscapheInstalled(Bathyscaphe bathyscaphe)
        {
            // Drops the previous bathyscaphe's detail subscription, so only the installed
            // bathyscaphe feeds OnDetailInstalled.
            RxUtils.SafeUnsubscribe(ref subscription);

            if (bathyscaphe == null)
            {
                return;
            }

            subscription = new CompositeDisposable();

            // An active offer is dropped when the installed bathyscaphe's Id is equal to or above
            // the reward bathyscaphe's Id.
            if (ActiveOffer != null && ActiveOffer.Bathyscaphe != null && bathyscaphe.Id >= ActiveOffer.Bathyscaphe.Id)
            {
                ActiveOffer = null;
            }

            bathyscaphe.OnDetailInstalled.Subscribe(OnDetailInstalled).AddTo(subscription);
            // Re-evaluates offers for the new bathyscaphe at once, using its first installed
            // detail. This needs InstalledDetails to hold at least one entry.
            OnDetailInstalled(bathyscaphe.InstalledDetails[0]);
        }

        /// <summary>
        /// Scans offersBaseData in order and activates the first offer that meets all of these: not
        /// already active, meant for the current bathyscaphe, at a level the triggering detail has
        /// reached, and no other installed detail already at that level. For example, with level 3
        /// and a detail just raised to 3 while the others are at 1 and 2, the offer activates. If
        /// another detail is at 4, it is skipped.
        /// </summary>
        private void OnDetailInstalled(Detail detail)
        {
            var bathyscaphe = bathyscapheModule.Bathyscaphe;

            for (int i = 0; i < offersBaseData.Count; ++i)
            {
                if (ActiveOffer != null && ActiveOffer.BaseData.Id == offersBaseData[i].Id)
                {
                    continue;
                }
                if (bathyscaphe.Id != offersBaseData[i].bathyscapheId)
                {
                    continue;
                }
                if (detail.Level < offersBaseData[i].detailLevel)
                {
                    continue;
                }

                int detailLevel = offersBaseData[i].detailLevel;
                bool haveOffer = false;
                // The triggering detail itself is excluded, so only other details at or above the
                // level block the offer.
                for (int j = 0; j < bathyscaphe.InstalledDetails.Count; ++j)
                {
                    var installedDetail = bathyscaphe.InstalledDetails[j];
                    if (installedDetail == detail || installedDetail.Level < detailLevel)
                    {
                        continue;
                    }
                    haveOffer = true;
                    break;
                }
                if (haveOffer)
                {
                    continue;
                }

                // A new activation restarts the timer from the configured duration and resets the
                // notification flag. It stops the scan, so at most one offer activates per event.
                ActiveOffer = new BathyscapheOffer(offersBaseData[i]);
                timeToEnd = ActiveOffer.BaseData.duration;
                IsUserNotified = false;
                repository.SaveProvider.Save();
                break;
            }
            // Runs even when nothing new was activated. GenerateReward returns early once a reward
            // exists, so an existing offer only retries if its reward is still missing.
            if (HasActiveOffer)
            {
                ActiveOffer.GenerateReward(bathyscapheModule);
            }
        }

        /// <summary>
        /// A missing or None-tagged save leaves every default in place.
        /// </summary>
        private void ReadSave(JSONNode save)
        {
            if (save == null || save.Tag == JSONNodeType.None)
            {
                return;
            }

            timeToEnd = save[timeToEndKey].AsFloat;
            lastUnprocessedOfferId = save[lastUnprocessedOfferIdKey].AsInt;
            IsUserNotified = save[userNotifiedKey].AsBool;
            JSONNode activeOfferNode = save[activeOfferKey];
            if (activeOfferNode.Tag != JSONNodeType.None)
            {
                int activeOfferId = activeOfferNode.AsInt;
                // A saved active id that is no longer in the configuration is ignored, leaving no
                // active offer. A restored offer gets its reward rebuilt because rewards are not
                // saved.
                for (int i = 0; i < offersBaseData.Count; ++i)
                {
                    if (offersBaseData[i].Id != activeOfferId)
                    {
                        continue;
                    }
                    ActiveOffer = new BathyscapheOffer(offersBaseData[i]);
                    ActiveOffer.GenerateReward(bathyscapheModule);
                    break;
                }
            }
        }

        /// <summary>
        /// Does nothing when no pending offer can be found. Otherwise the module applies the offer
        /// first, then OfferApplied clears the pending id and saves.
        /// </summary>
        internal void OfferPurchased()
        {
            var offer = FindUnprocessedOffer();
            if (offer == null)
            {
                return;
            }
            bathyscapheModule.ApplyOffer(offer);
            OfferApplied(offer);
        }

        /// <summary>
        /// A canceled purchase only forgets the pending id; the offer stays active with its timer.
        /// </summary>
        internal void OfferCanceled()
        {
            lastUnprocessedOfferId = 0;
        }

        internal void OfferFailed()
        {
            lastUnprocessedOfferId = 0;
        }

        private BathyscapheOffer FindUnprocessedOffer()
        {
            // The live instance is preferred, so OfferApplied can recognise it and clear it.
            if (HasActiveOffer && lastUnprocessedOfferId == ActiveOffer.BaseData.Id)
            {
                return ActiveOffer;
            }

            // Otherwise the offer is rebuilt from configuration by id, which covers a purchase
            // that finished after the offer expired or was replaced.
            BathyscapheOffer.Base offerBase = null;
            for (int i = 0; i < offersBaseData.Count; ++i)
            {
                if (offersBaseData[i].Id != lastUnprocessedOfferId)
                {
                    continue;
                }
                offerBase = offersBaseData[i];
                break;
            }
            if (offerBase == null)
            {
                return null;
            }
            BathyscapheOffer offer = new BathyscapheOffer(offerBase);
            offer.GenerateReward(bathyscapheModule);
            return offer;
        }
    }
}
