/*
 * Places each configured artifact object in lists that change as the game goes on.
 * notBoughtArtifacts holds artifacts not yet owned or available again. availableArtifacts holds
 * those among them whose required artifact is bought and whose required achievement is received.
 * activeArtifacts holds timed artifacts that are running, and boughtArtifacts holds constant
 * artifacts and spent non-repeatable ones. Purchases by soft currency, hard currency or rewarded
 * ads go through the provider repository and end in ActivateArtifact, which moves the artifact and
 * refreshes availability. Tick counts active timers down and moves expired artifacts on. ToJSON
 * saves bought ids and the active artifacts with their timers, which the constructor restores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;
using DrasaRa.Bathyscapher.Model.Gaming.Achievements;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using DrasaRa.Bathyscapher.Model.Saving;
using TorroLor;
using TorroLor.Utils.Collections;
using UniRx;
using SimpleJSON;
using DrasaRa.Bathyscapher.Model.Analytics;

namespace DrasaRa.Bathyscapher.Model.Gaming.Artifacts
{
    public class ArtifactProcessor : ITickable, IEncodable
    {
        private const string artifactsKey = "artfcts";
        private const string boughtArtifactsKey = "bght_artfcts";
        private const string activeArtifactsKey = "actv_artfcts";
        
        private IProvidersRepository repository;
        private AchievementProcessor achievementProcessor;
        private EffectProcessor effectProcessor;

        private Artifact adsArtifact;
        private List<Artifact> boughtArtifacts = new List<Artifact>();
        private List<Artifact> notBoughtArtifacts = new List<Artifact>();
        private List<Artifact> activeArtifacts = new List<Artifact>();
        private List<IArtifactWorker> activeArtifactWorkers = new List<IArtifactWorker>();
        private List<Artifact> availableArtifacts = new List<Artifact>();

        private Subject<Null> onArtifactsUpdated = new Subject<Null>();
        private Subject<Null> onAdsArtifactsUpdated = new Subject<Null>();

        private Subject<Artifact> onActivateArtifact = new Subject<Artifact>();

        public ArtifactProcessor(IProvidersRepository repository,
            ArtifactsDataContainer artifactsData,
            EffectProcessor effectProcessor, 
            AchievementProcessor achievementProcessor,
            JSONNode saveData)
        {
            this.repository = repository;
            this.achievementProcessor = achievementProcessor;
            this.effectProcessor = effectProcessor;

            // Bought artifacts are restored from ids alone because they never tick. Active
            // artifacts are restored with their saved timers, and entries whose ids are missing
            // from the configuration are dropped.
            if (saveData != null)
            {
                var bought = saveData[boughtArtifactsKey].AsArray;
                for (int i = 0; i < bought.Count; i++)
                {
                    int id = bought[i].AsInt;
                    var baseData = artifactsData.GetById(id);
                    if (baseData == null)
                        continue;
                    boughtArtifacts.Add(new Artifact(baseData));
                }

                var actives = saveData[activeArtifactsKey].AsArray;
                for (int i = 0; i < actives.Count; i++)
                {
                    var active = Artifact.FromJson(actives[i], artifactsData);
                    if (active == null)
                        continue;

                    AddActiveArtifact(active);
                }
            }
            
            // Anything neither bought nor active starts as not bought; availability is decided
            // separately in UpdateAvailableArtifacts.
            foreach (var baseData in artifactsData)
            {
                if (IsArtifactBought(baseData.Id))
                    continue;
                
                if (IsArtifactActive(baseData.Id))
                    continue;
                    
                notBoughtArtifacts.Add(new Artifact(baseData));
            }
            
            // A new achievement can satisfy a requirement, so availability is recomputed and
            // listeners are told.
            achievementProcessor.OnAchievementReceived.Subscribe(_ =>
            {
                UpdateAvailableArtifacts(true);
            });
            // Fills the available list for the first time; nothing can be subscribed yet, because
            // the constructor has not returned.
            UpdateAvailableArtifacts(true);
        }
        
        public bool CanUseAdsArtifacts
        {
            get
            {
                // Kilometres are compared first, and meters decide only on an equal kilometre
                // count. With a threshold of 5 km 300 m, a journey at 5 km 250 m gives false, one
                // at 5 km 300 m gives true and one at 6 km 0 m gives true.
                var journey = repository.GamingManagerProvider.Journey;
                long km = repository.GameConfiguration.data.adsArtifactOpenKm;
                if (journey.Kilometers > km)
                {
                    return true;
                }
                else if (journey.Kilometers < km)
                {
                    return false;
                }
                else
                {
                    float meters = repository.GameConfiguration.data.adsArtifactOpenMeters;
                    return journey.Meters >= meters;
                }
            }
        }

        public IList<Artifact> ActiveArtifacts
        {
            get { return activeArtifacts.ToImmutable(); }
        }
        
        public IList<Artifact> AvailableArtifacts
        {
            get { return availableArtifacts.ToImmutable(); }
        }

        public IList<Artifact> BoughtArtifacts
        {
            get { return boughtArtifacts.ToImmutable(); }
        }

        public IObservable<Null> OnArtifactsUpdated
        {
            get { return onArtifactsUpdated; }
        }

        public IObservable<Null> OnAdsArtifactsUpdated
        {
            get { return onAdsArtifactsUpdated; }
        }

        public IObservable<Artifact> OnActivateArtifact
        {
            get { return onActivateArtifact; }
        }

        /// <summary>
        /// Caches the first ads artifact found in the not-bought, then available, then active list.
        /// The same objects move between lists, so the cached reference stays usable. When none is
        /// found, null is returned and the search runs again on the next read.
        /// </summary>
        public Artifact AdsArtifact
        {
            get
            {
                if (adsArtifact != null)
                {
                    return adsArtifact;
                }
                else
                {
                    foreach (var artifact in notBoughtArtifacts)
                    {
                        if (artifact.baseData.isForAds)
                        {
                            return adsArtifact = artifact;
                        }
                    }

                    foreach (var artifact in availableArtifacts)
                    {
                        if (artifact.baseData.isForAds)
                        {
                            return adsArtifact = artifact;
                        }
                    }

                    foreach (var artifact in activeArtifacts)
                    {
                        if (artifact.baseData.isForAds)
                        {
                            return adsArtifact = artifact;
                        }
                    }
                }
                
                return adsArtifact;
            }
        }

        public void Tick(float dt)
        {
            var removed = false;
            // Removing the current entry shifts later ones down, so i is stepped back to visit the
            // element now at the same index.
            for (int i = 0; i < activeArtifactWorkers.Count; i++)
            {
                var worker = activeArtifactWorkers[i];
                worker.Tick(dt);
                
                if (!worker.IsActive)
                {
                    // The cast holds because AddActiveArtifact is the only way workers are added,
                    // and it adds the same artifact object to both lists.
                    var artifact = (Artifact)worker;
                    RemoveActiveArtifact(artifact);
                    
                    // Repeatable artifacts return to the not-bought pool and can become available
                    // again; others are kept as bought, which can unlock artifacts that require
                    // them.
                    if (artifact.baseData.repeatable)
                        notBoughtArtifacts.Add(artifact);
                    else
                        boughtArtifacts.Add(artifact);
                    
                    i--;
                    removed = true;
                }
            }
            
            if (removed)
            {
                // Availability is refreshed without its own event, and one update event is then
                // sent whether or not availability changed.
                UpdateAvailableArtifacts(false);
                onArtifactsUpdated.OnNext(null);
            }
        }

        public bool IsAvailableArtifact(Artifact artifact)
        {
            return artifact != null && availableArtifacts.Contains(artifact);
        }

        /// <summary>
        /// Does nothing and calls neither callback for an unavailable artifact or a missing
        /// repository. Both costs go to the shop provider, and activation happens only in its
        /// success callback.
        /// </summary>
        public void ActivateArtifactBySoftCurrency(Artifact artifact, Block onSuccess = null, FailBlock onFail = null)
        {
            if (!IsAvailableArtifact(artifact))
                return;
            
            if (repository != null)
            {
                repository.ShopingProvider.SpendSoftCurrency(artifact.baseData.softCost,
                   artifact.baseData.hardCost,
                    () =>
                    {
                        AnalyticsManager.Instance.PurchaseOfArtifacts(artifact, true);
                        ActivateArtifact(artifact);
                        DelegateUtils.SafeInvoke(onSuccess);
                    }, onFail);
            }
        }
        
        public void ActivateArtifactByHardCurrency(Artifact artifact, Block onSuccess = null, FailBlock onFail = null)
        {
            if (!IsAvailableArtifact(artifact))
                return;
            if (repository != null)
            {
                repository.ShopingProvider.SpendHardCurrency(artifact.baseData.hardCost, 
                    () =>
                    {
                        AnalyticsManager.Instance.PurchaseOfArtifacts(artifact, false);
                        ActivateArtifact(artifact);
                        DelegateUtils.SafeInvoke(onSuccess);
                    }, onFail);
            }
        }

        /// <summary>
        /// Unlike the currency purchases, this path does not require the artifact to be available.
        /// It needs an ads artifact and enough journey distance, and a running ads artifact gets
        /// its timer extended.
        /// </summary>
        public void ActivateArtifactByAds(Artifact artifact, Block onSuccess = null, FailBlock onFail = null)
        {
            if (!artifact.baseData.isForAds)
                return;
            if (!CanUseAdsArtifacts)
                return;

            // Captured before the video because activation changes IsActive; analytics then learns
            // whether the ad extended a running artifact.
            bool forContinue = artifact.IsActive ? true : false;

            if (repository != null)
            {
                repository.AdvertisementProvider.ShowRewardedVideo(AnalyticsManager.AdsSource.Artifact, () =>
                {
                    ActivateArtifact(artifact);
                    DelegateUtils.SafeInvoke(onSuccess);
                    AnalyticsManager.Instance.PurchaseOfArtifacts(artifact, false, forContinue);
                }, null, onFail);
            }
        }

        public bool AreThereActiveArtifactsForAds()
        {
            foreach (var item in ActiveArtifacts)
            {
                if(item.baseData.isForAds)
                    return true;
            }
            return false;
        }
        
        JSONNode IEncodable.ToJSON()
        {
            var node = new JSONObject();
            var bought = new JSONArray();
            for (int i = 0; i < boughtArtifacts.Count; i++)
            {
                bought[i] = boughtArtifacts[i].Id;
            }
            node[boughtArtifactsKey] = bought;
            
            var actives = new JSONArray();
            for (int i = 0; i < activeArtifacts.Count; i++)
            {
                // Each active artifact writes its id and remaining timer, which Artifact.FromJson
                // reads back.
                actives[i] = ((IEncodable)activeArtifacts[i]).ToJSON();
            }
            node[activeArtifactsKey] = actives;
            
            return node;
        }

        /// <summary>
        /// Force-activates the artifact ids listed under the artifacts key at no cost, doing
        /// nothing when the key is absent. For each id found among the not-bought or available
        /// artifacts, the chain of required artifacts is taken out of both lists and added to
        /// bought only when the target is constant. For a timed target the prerequisites are only
        /// taken out of those lists. Each found prerequisite is removed from both searched lists,
        /// so the walk ends once an id is no longer found.
        /// </summary>
        public void ReplaceBasicParameters(JSONNode data)
        {
            if (data[artifactsKey].Tag == JSONNodeType.None) return;

            int[] artifactsId;
            var artifacts = data[artifactsKey].AsArray;
            artifactsId = new int[artifacts.Count];
            for(int i = 0; i < artifactsId.Length; i++)
            {
                artifactsId[i] = artifacts[i].AsInt;
            }

            foreach (var item in artifactsId)
            {
                var activatedArtifact = FindArtifactById(item);
                if (activatedArtifact == null) continue;

                var requiredArtifact = FindArtifactById(activatedArtifact.baseData.requiredArtifact);
                while (requiredArtifact != null)
                {
                    availableArtifacts.Remove(requiredArtifact);
                    notBoughtArtifacts.Remove(requiredArtifact);

                    if (activatedArtifact.IsConstant)
                        boughtArtifacts.Add(requiredArtifact);

                    requiredArtifact = FindArtifactById(requiredArtifact.baseData.requiredArtifact);
                }
                // Goes through ActivateArtifact directly, so no availability check or payment
                // applies.
                ActivateArtifact(activatedArtifact);
            }
        }

        /// <summary>
        /// Unlike AdsArtifact, this searches only the available and active lists, caches nothing
        /// and returns null when none is found.
        /// </summary>
        public Artifact FindAdsArtifact()
        {
            foreach (var artifact in availableArtifacts)
            {
                if (artifact.baseData.isForAds)
                    return artifact;
            }

            foreach (var artifact in activeArtifacts)
            {
                if (artifact.baseData.isForAds)
                    return artifact;
            }

            return null;
        }

        private Artifact FindArtifactById(int id)
        {
            // Ids of zero or below mean no artifact and are never looked up. Bought and active
            // artifacts are not searched, so they are never found here.
            if (id <= 0) return null;

            foreach (var item in notBoughtArtifacts)
            {
                if (item.Id == id)
                    return item;
            }

            foreach (var item in availableArtifacts)
            {
                if (item.Id == id)
                    return item;
            }

            return null;
        }

        private void ActivateArtifact(Artifact artifact)
        {
            var worker = artifact as IArtifactWorker;
            // Activation that returns false, which means refused or merely extended, leaves every
            // list untouched. Only the extension path runs this callback and sends its three
            // events.
            if (!worker.Activate(effectProcessor, () =>
            {
                onAdsArtifactsUpdated.OnNext(null);
                onArtifactsUpdated.OnNext(null);
                onActivateArtifact.OnNext(artifact);
            }))
                return;
            

            availableArtifacts.Remove(artifact);
            notBoughtArtifacts.Remove(artifact);
            
            // Constant artifacts are owned as soon as they are activated, while timed ones tick
            // until Tick moves them on.
            if (artifact.IsConstant)
            {
                boughtArtifacts.Add(artifact);
            }
            else
            {
                AddActiveArtifact(artifact);
            }
            
            // Activation can satisfy other artifacts' requirements, so availability is refreshed
            // before the events; the update event here is sent directly rather than through the
            // notify flag.
            UpdateAvailableArtifacts(false);
            onArtifactsUpdated.OnNext(null);
            onActivateArtifact.OnNext(artifact);
            
            if (artifact.baseData.isForAds)
            {
                onAdsArtifactsUpdated.OnNext(null);
            }
        }

        private bool IsArtifactBought(int artifactId)
        {
            return HasArtifactInList(artifactId, boughtArtifacts);
        }
        
        private bool IsArtifactActive(int artifactId)
        {
            return HasArtifactInList(artifactId, activeArtifacts);
        }

        private bool HasArtifactInList(int artifactId, List<Artifact> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Id == artifactId)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Syncs availableArtifacts with notBoughtArtifacts. A not-bought artifact that meets its
        /// requirements is added unless already present, and one that does not is removed if
        /// present. The hash set mirrors the list so both checks are constant time. Entries that
        /// have left notBoughtArtifacts are not touched here; callers remove them first. The list
        /// is re-sorted by id only when something changed.
        /// </summary>
        private void UpdateAvailableArtifacts(bool notify)
        {
            var hash = new HashSet<Artifact>(availableArtifacts);
            bool changed = false;
            foreach (var artifact in notBoughtArtifacts)
            {
                if (CanActivate(artifact))
                {
                    if (!hash.Add(artifact))
                        continue;
                    availableArtifacts.Add(artifact);
                    changed = true;
                }
                else
                {
                    if (!hash.Remove(artifact))
                        continue;
                    availableArtifacts.Remove(artifact);
                    changed = true;
                }
            }
            if (changed)
            {
                availableArtifacts.Sort();
                // Callers that send their own update event pass false to avoid sending it twice.
                if (notify)
                {
                    onArtifactsUpdated.OnNext(null);
                }
            }
        }

        private bool CanActivate(Artifact artifact)
        {
            return HasRequiredArtifact(artifact) && HasRequiredAchievement(artifact);
        }

        /// <summary>
        /// Both lists hold the same objects: one is the public view, and the other lets Tick call
        /// the worker interface without a cast.
        /// </summary>
        private void AddActiveArtifact(Artifact artifact)
        {
            activeArtifacts.Add(artifact);
            activeArtifactWorkers.Add(artifact);
        }

        private void RemoveActiveArtifact(Artifact artifact)
        {
            activeArtifacts.Remove(artifact);
            activeArtifactWorkers.Remove(artifact);
        }

        private bool HasRequiredArtifact(Artifact artifact)
        {
            int requiredId = artifact.baseData.requiredArtifact;
            // A required id of zero or below means no requirement. Otherwise the required artifact
            // must be in the bought list, and a running timed artifact does not count.
            if (requiredId <= 0)
                return true;
            return IsArtifactBought(requiredId);
        }
        
        private bool HasRequiredAchievement(Artifact artifact)
        {
            int requiredId = artifact.baseData.requiredAchievement;
            // A required achievement id of zero or below means no requirement.
            if (requiredId <= 0)
                return true;
            return achievementProcessor.IsAchievementReceived(requiredId);
        }
    }
}
