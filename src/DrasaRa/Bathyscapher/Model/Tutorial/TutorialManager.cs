/*
 * Tracks the player's progress through the basic tutorial and the new-bathyscaphe tutorial,
 * keeping it as flags in a TutorialState that is saved under its own key. The constructor loads
 * the state and infers steps already reached from the current game: the needed detail being
 * installed or crafted, collected resources, oxygen in storage, and owned bathyscaphes. It then
 * subscribes to bathyscaphe events, but only for tutorials that are still open. UI code calls the
 * public step methods, most of which set one flag, report the step to analytics and save. The Show
 * and Can properties combine flags to decide what to display, and Tick drives the resource checker
 * until resources are collected.
 */
using TorroLor;
using DrasaRa.Bathyscapher.Model.Analytics;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.Model.Saving;
using SimpleJSON;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.Tutorial
{
    public class TutorialManager : ISaveable, ITickable
    {
        /// <summary>
        /// Tutorial settings read from the game configuration JSON: the resources to collect, the
        /// id of the detail that the detail steps refer to, and whether the basic tutorial may be
        /// skipped.
        /// </summary>
        public class Base
        {
            public readonly NeededResource[] neededResources;
            public readonly int neededDetail;
            public readonly bool canSkip;
            public Base(JSONNode node)
            {
                // An empty array yields a zero-length neededResources; entry order is kept, and
                // CheckBasicTutorialParts looks only at the first entry.
                var JSNeededResources = node["needed_resources"].AsArray;
                this.neededResources = new NeededResource[JSNeededResources.Count];
                for (int i = 0; i < JSNeededResources.Count; i++)
                {
                    var res = new NeededResource(JSNeededResources[i]);
                    this.neededResources[i] = res;
                }
                this.neededDetail = node["needed_detail"].AsInt;
                this.canSkip = node["can_skip"].AsBool;
            }

        }

        /// <summary>
        /// Key under which the state is saved and read back through the save provider; state saved
        /// under a different key would not be read here.
        /// </summary>
        private const string saveKey = "ttrl";
        private Base baseData;
        private TutorialState state;
        private IGamingState gamingState;
        private ResourceCheker resourceCheker;
        private ISaveProvider saveProvider;

        /// <summary>
        /// Order matters: the state must exist and resourceCheker must be built from baseData
        /// before the two Check calls, which read both. The checks run before the subscriptions so
        /// that steps inferred at startup decide which events are still subscribed to.
        /// </summary>
        public TutorialManager(bool IsFirstLaunch, IProvidersRepository repository, IGamingState gamingState)
        {
            this.gamingState = gamingState;
            this.saveProvider = repository.SaveProvider;
            var saveDataRaw = repository.SaveProvider.GetSaveDataByKey(saveKey);
            // When no save entry exists, the state receives null data.
            this.state = new TutorialState(IsFirstLaunch, saveDataRaw != null ? saveDataRaw.data : null);
            this.baseData = repository.GameConfiguration.data.tutorial;
            this.resourceCheker = new ResourceCheker(baseData.neededResources, this, gamingState);
            this.CheckBasicTutorialParts();
            this.CheckNewBathyscapheTutorialParts();
            // Detail events are filtered to the configured detail id, so installing, unlocking or
            // crafting any other detail leaves the flags unchanged.
            if (State.BasicTutorialCompleted == false)
            {
                this.gamingState.BathyscapheModule.Bathyscaphe.OnDetailInstalled
                    .Where(this.IsNeedDetail)
                    .Subscribe(this.OnDetailInstalled);
                this.gamingState.BathyscapheModule.Bathyscaphe.OnDetailUnlock
                    .Where(this.IsNeedDetail)
                    .Subscribe(this.OnDetailUnlock);
                this.gamingState.BathyscapheModule.Bathyscaphe.OnDetailCrafted
                    .Where(this.IsNeedDetail)
                    .Subscribe(this.OnDetailCrafted);
            }

            // These handlers are attached only if the new-bathyscaphe tutorial is unfinished after
            // the startup inference above.
            if(State.NewBathyscapheTutorialCompleted == false)
            {
                this.gamingState.BathyscapheModule.OnBathyscapheUnlocked
                    .Subscribe(this.OnBathyscapheUnlocked);
                this.gamingState.BathyscapheModule.OnBathyscapheCrafted
                    .Subscribe(this.OnBathyscapheCrafted);
            }
        }

        public ITutorialState State
        {
            get
            {
                return this.state;
            }
        }

        public Base BaseData
        {
            get
            {
                return this.baseData;
            }
        }

        public ResourceCheker ResourceCheker
        {
            get => resourceCheker;
        }
        /// <summary>
        /// True only in the window after the gift step is done and before the license step is done.
        /// </summary>
        public bool ShowNewBathyscapheLicenseCost
        {
            get
            {
                return this.State.NewBathyscapheGiftCompleted && this.State.NewBathyscapheLicenseCompleted == false;
            }
        }
        /// <summary>
        /// True after the license step until the craft step is done.
        /// </summary>
        public bool ShowNewBathyscapheResourcesCraft
        {
            get
            {
                return this.State.NewBathyscapheLicenseCompleted && this.State.NewBathyscapheCraftCompleted == false;
            }
        }
        /// <summary>
        /// Movement is offered only after the first afloat and before the move step is recorded.
        /// </summary>
        public bool CanMoveBathyscaphe
        {
            get
            {
                return this.State.FirstAfloat && this.State.BathyscapheMoveCompleted == false;
            }
        }
        /// <summary>
        /// Reads the bathyscaphe module's soft unlock price on every access; nothing here caches
        /// it.
        /// </summary>
        public CurrencyAmount NewBathyscapheLicenseCost{
            get
            {
                return this.gamingState.BathyscapheModule.GetUnlockSoftPrice();
            }
        }

        /// <summary>
        /// Evaluated on each read: requires IsAllDetailsFullyUpgraded on the current bathyscaphe
        /// and the new-bathyscaphe tutorial to be still open.
        /// </summary>
        public bool CanShowNewBathyscapheTutorial{
            get
            {
                return this.gamingState.BathyscapheModule.Bathyscaphe.IsAllDetailsFullyUpgraded() && state.NewBathyscapheTutorialCompleted == false;
            }
        }

        /// <summary>
        /// The resource checker advances only while collection is pending; once ResourcesCollected
        /// is true, ticks no longer reach it.
        /// </summary>
        void ITickable.Tick(float dt)
        {
            if (this.state.ResourcesCollected == false)
            {
                this.resourceCheker.Tick(dt);
            }
        }

        /// <summary>
        /// Serializes the whole state under saveKey; nothing in this class calls it directly.
        /// </summary>
        SaveData ISaveable.ToSaveData()
        {
            return new SaveData(saveKey, this.state.ToJSON());
        }

        /// <summary>
        /// These event handlers only set flags: unlike the public step methods, they report nothing
        /// to analytics and do not save.
        /// </summary>
        private void OnDetailInstalled(Detail detail)
        {
            this.state.InstalOfDetailPartCompleted = true;
        }

        private void OnDetailUnlock(Detail detail)
        {
            this.state.LicenseOfDetailPartCompleted = true;
        }

        private void OnDetailCrafted(Detail detail)
        {
            this.state.CraftOfDetailPartCompleted = true;
        }
        /// <summary>
        /// Unlocking any bathyscaphe completes the license step; the setter raises
        /// OnNewBathyscapheLicenseCompleted on the first change to true.
        /// </summary>
        private void OnBathyscapheUnlocked( Bathyscaphe bathyscaphe){
            this.state.NewBathyscapheLicenseCompleted = true;
        }
        private void OnBathyscapheCrafted(Bathyscaphe bathyscaphe){
            this.OnBathyscapheCrafted();
        }

        /// <summary>
        /// A null detail never matches; otherwise the detail's id is compared with the configured
        /// neededDetail.
        /// </summary>
        private bool IsNeedDetail(Detail detail)
        {
            return detail != null && detail.Id == this.baseData.neededDetail;
        }
        /// <summary>
        /// Does nothing when the configuration forbids skipping. Otherwise it marks every
        /// basic-tutorial step done at once, without analytics events, and leaves the quest and
        /// new-bathyscaphe flags as they are. Setters that were false raise their observables.
        /// </summary>
        public void SkipBaseTutorial()
        {
            if (this.baseData.canSkip == false)
            {
                return;
            }
            this.state.FirstSceneCompleted = true;
            this.state.FirstDiveCompleted = true;
            this.state.FirstAfloat = true;
            this.state.BathyscapheMoveCompleted = true;
            this.state.ResourcesMessagesShowed = true;
            this.state.ResourcesCollected = true;
            this.state.SaleOfResourcePartCompleted = true;
            this.state.LicenseOfDetailPartCompleted = true;
            this.state.CraftOfDetailPartCompleted = true;
            this.state.InstalOfDetailPartCompleted = true;
            this.state.BasicTutorialCompleted = true;
            this.saveProvider.Save();
        }

        public void FirstSceneCompleted()
        {
            this.state.FirstSceneCompleted = true;
            AnalyticsManager.Instance.TutorialStepCompleted(AnalyticsManager.TutorialStep.FirstScene);
            this.saveProvider.Save();
        }

        public void FirstDiveCompleted()
        {
            this.state.FirstDiveCompleted = true;
            AnalyticsManager.Instance.TutorialStepCompleted(AnalyticsManager.TutorialStep.FirstDive);
            this.saveProvider.Save();
        }

        public void FirstAfloat()
        {
            this.state.FirstAfloat = true;
            AnalyticsManager.Instance.TutorialStepCompleted(AnalyticsManager.TutorialStep.FirstAfloat);
            this.saveProvider.Save();
        }

        /// <summary>
        /// Quest steps neither save nor report to analytics, and QuestsAppearOnProcess is not
        /// written by TutorialState.ToJSON, so it is false again after a reload.
        /// </summary>
        public void QuestTutorialStarted()
        {
            this.state.QuestsAppearOnProcess = true;
        }
        /// <summary>
        /// Clears the in-progress flag and records completion together, so callers never see both
        /// flags true after this call.
        /// </summary>
        public void QuestTutorialCompleted()
        {
            this.state.QuestsAppearOnProcess = false;
            this.state.QuestsAppearCompleted = true;
        }

        public void BathyscapheMoveCompleted()
        {
            this.state.BathyscapheMoveCompleted = true;
            AnalyticsManager.Instance.TutorialStepCompleted(AnalyticsManager.TutorialStep.BathyscapheMove);
            this.saveProvider.Save();
        }

        public void ResourcesMessagesShowed()
        {
            this.state.ResourcesMessagesShowed = true;
            AnalyticsManager.Instance.TutorialStepCompleted(AnalyticsManager.TutorialStep.ResourcesMessages);
            this.saveProvider.Save();
        }

        public void ResourcesCollected()
        {
            this.state.ResourcesCollected = true;
            AnalyticsManager.Instance.TutorialStepCompleted(AnalyticsManager.TutorialStep.ResourcesCollected);
            this.saveProvider.Save();
        }

        public void SaleOfResourcePartCompleted()
        {
            this.state.SaleOfResourcePartCompleted = true;
            AnalyticsManager.Instance.TutorialStepCompleted(AnalyticsManager.TutorialStep.SaleOfResource);
            this.saveProvider.Save();
        }

        public void LicenseOfDetailPartCompleted()
        {
            this.state.LicenseOfDetailPartCompleted = true;
            AnalyticsManager.Instance.TutorialStepCompleted(AnalyticsManager.TutorialStep.LicenseOfDetail);
            this.saveProvider.Save();
        }

        public void CraftOfDetailPartCompleted()
        {
            this.state.CraftOfDetailPartCompleted = true;
            AnalyticsManager.Instance.TutorialStepCompleted(AnalyticsManager.TutorialStep.CraftOfDetail);
            this.saveProvider.Save();
        }

        public void InstalOfDetailPartCompleted()
        {
            this.state.InstalOfDetailPartCompleted = true;
            AnalyticsManager.Instance.TutorialStepCompleted(AnalyticsManager.TutorialStep.InstalOfDetail);
            this.saveProvider.Save();
        }

        public void BasicTutorialCompleted()
        {
            this.state.BasicTutorialCompleted = true;
            AnalyticsManager.Instance.TutorialStepCompleted(AnalyticsManager.TutorialStep.BasicTutorial);
            this.saveProvider.Save();
        }

        public void NewBathyscapheGiftCompleted(){
            this.state.NewBathyscapheGiftCompleted = true;
            AnalyticsManager.Instance.TutorialStepCompleted( AnalyticsManager.TutorialStep.NewBathyscapheGift );
            this.saveProvider.Save();
        }
        public void NewBathyscapheLicenseCompleted(){
            this.state.NewBathyscapheLicenseCompleted = true;
            AnalyticsManager.Instance.TutorialStepCompleted( AnalyticsManager.TutorialStep.NewBathyscapheLicense );
            this.saveProvider.Save();
        }
        public void NewBathyscapheCraftCompleted(){
            this.state.NewBathyscapheCraftCompleted = true;
            AnalyticsManager.Instance.TutorialStepCompleted( AnalyticsManager.TutorialStep.NewBathyscapheGift );
            this.saveProvider.Save();
        }
        public void NewBathyscapheTutorialCompleted(){
            this.state.NewBathyscapheTutorialCompleted = true;
            AnalyticsManager.Instance.TutorialStepCompleted( AnalyticsManager.TutorialStep.NewBathyscapheTutorial );
            this.saveProvider.Save();
        }

        /// <summary>
        /// Infers completed steps from game state by walking the basic tutorial backwards, from
        /// install to first scene. A single completed flag carries forward, so once any step is
        /// found done, every earlier unset step is marked done too. Example: the detail is crafted
        /// but not installed, so install stays false, craft turns completed to true, and license,
        /// sale, collection, messages, move, afloat, dive and scene all become true. Flags already
        /// set are never cleared.
        /// </summary>
        private void CheckBasicTutorialParts()
        {
            var bathyscaphe = gamingState.BathyscapheModule.Bathyscaphe;
            var desiredDetail = bathyscaphe.GetDetailWithId(baseData.neededDetail);
            // Starts true when the configured detail is missing or IsOldDetail holds for it, which
            // completes every unset step below; otherwise it starts from the stored
            // BasicTutorialCompleted.
            var completed = (desiredDetail == null || bathyscaphe.IsOldDetail(desiredDetail)) ? true : state.BasicTutorialCompleted;
            if (state.InstalOfDetailPartCompleted == false)
            {
                if (desiredDetail != null && bathyscaphe.IsDetailInstalled(desiredDetail))
                {
                    completed = true;
                }
                state.InstalOfDetailPartCompleted = completed;
                // Install is the last detail step, so inferring it also closes the whole basic
                // tutorial.
                if(state.BasicTutorialCompleted == false)
                {
                    state.BasicTutorialCompleted = completed;
                }
            }
            else
            {
                // A recorded install means the basic tutorial is over, so completion is forced for
                // it and for every earlier step that follows.
                completed = true;
                state.BasicTutorialCompleted = completed;
            }

            if (state.CraftOfDetailPartCompleted == false)
            {
                if (desiredDetail != null && bathyscaphe.IsDetailCrafted(desiredDetail))
                {
                    completed = true;
                }
                state.CraftOfDetailPartCompleted = completed;
            }

            if (state.LicenseOfDetailPartCompleted == false)
            {
                if (desiredDetail != null && bathyscaphe.IsDetailLicenseOverpriced(desiredDetail))
                {
                    completed = true;
                }
                state.LicenseOfDetailPartCompleted = completed;
            }

            if (state.SaleOfResourcePartCompleted == false)
            {
                // Only the first needed resource is consulted: a null entry counts as not enough,
                // otherwise an amount below 1 does. Example: resources are collected and the
                // player now holds 0 of that resource, so the sale step is treated as done.
                bool resourcesNotEnough = resourceCheker.NeededResources[0] != null ? resourceCheker.NeededResources[0].Resource.Amount < 1 : true;
                if (state.ResourcesCollected == true || resourceCheker.AreResourcesCollected())
                {
                    if (resourcesNotEnough)
                    {
                        completed = true;
                    }
                }
                state.SaleOfResourcePartCompleted = completed;
            }

            // The checker's AreResourcesCollected can complete this step even when the sale check
            // above did not.
            if (state.ResourcesCollected == false)
            {
                if (resourceCheker.AreResourcesCollected())
                {
                    completed = true;

                }
                state.ResourcesCollected = completed;
            }

            // The messages and move steps have no evidence of their own; they only follow the
            // carried flag.
            if (state.ResourcesMessagesShowed == false)
            {
                state.ResourcesMessagesShowed = completed;
            }

            if (state.BathyscapheMoveCompleted == false)
            {
                state.BathyscapheMoveCompleted = completed;
            }

            if (state.FirstAfloat == false)
            {
                // Oxygen left in storage counts as proof of a first afloat.
                if(gamingState.BathyscapheModule.OxygenStorage.IsEmpty == false)
                {
                    completed = true;
                }
                state.FirstAfloat = completed;
            }

            if (state.FirstDiveCompleted == false)
            {
                state.FirstDiveCompleted = completed;
            }
            if (state.FirstSceneCompleted == false)
            {
                state.FirstSceneCompleted = completed;
            }
            // Saves once after all inferences, which persists the startup changes made from the
            // constructor.
            this.saveProvider.Save();
        }
        /// <summary>
        /// Applies the same backwards inference to the new-bathyscaphe tutorial, starting from
        /// NewBathyscapheTutorialCompleted. A crafted bathyscaphe completes craft and the whole
        /// tutorial, any not-crafted bathyscaphe completes license, and gift follows the carried
        /// flag. Example: no crafted and one not-crafted bathyscaphe leaves craft false and sets
        /// license and gift true. Unlike the basic check, it does not call Save.
        /// </summary>
        public void CheckNewBathyscapheTutorialParts()
        {
            var BathyscapheModule = gamingState.BathyscapheModule;
            var completed = state.NewBathyscapheTutorialCompleted;
                if(state.NewBathyscapheCraftCompleted == false)
                {
                    if(BathyscapheModule.CraftedBathyscaphes.Count > 0)
                    {
                        completed = true;
                    }
                    state.NewBathyscapheCraftCompleted = completed;
                    if(state.NewBathyscapheTutorialCompleted == false){
                        state.NewBathyscapheTutorialCompleted = completed;
                    }
                }
                if(state.NewBathyscapheLicenseCompleted == false)
                {
                    if(BathyscapheModule.NotCraftedBathyscaphes.Count > 0)
                    {
                        completed = true;
                    }
                    state.NewBathyscapheLicenseCompleted = completed;
                }
                if(state.NewBathyscapheGiftCompleted == false)
                {
                    state.NewBathyscapheGiftCompleted = completed;
                }

        }
        /// <summary>
        /// Crafting completes the craft step. If the gift step had not been reached, gift, license
        /// and the whole tutorial are closed as well. It then saves immediately.
        /// </summary>
        private void OnBathyscapheCrafted(){
            Debug.Log("OnBathyscapheCrafted");
            this.state.NewBathyscapheCraftCompleted = true;
            if(state.NewBathyscapheGiftCompleted == false){
                this.state.NewBathyscapheGiftCompleted = true;
                this.state.NewBathyscapheLicenseCompleted = true;
                this.state.NewBathyscapheTutorialCompleted = true;
            }
            this.saveProvider.Save();
        }
    }
}
