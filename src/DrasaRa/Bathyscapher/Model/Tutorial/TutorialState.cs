/*
 * Holds the tutorial progress flags and converts them to and from a JSON object with short fixed
 * keys. A new state either starts with every flag false on first launch or reads each flag from
 * saved JSON, and ToJSON writes the same keys back. Four flags have backing fields and raise an
 * observable only when they change from false to true: resources messages shown, resources
 * collected, basic tutorial completed and new-bathyscaphe license completed. Listeners therefore
 * hear once per transition rather than on every assignment. The remaining flags are plain
 * auto-properties with no notifications.
 */
using System;
using TorroLor;
using SimpleJSON;
using UniRx;

namespace DrasaRa.Bathyscapher.Model.Tutorial
{
    public class TutorialState : ITutorialState
    {
        private const bool completed = false;

        /// <summary>
        /// Keys are part of the save format: each must match between InitializeFromSave and ToJSON,
        /// and renaming one makes existing saves read that flag as false.
        /// </summary>
        private const string firstSceneCompletedKey = "frt_scn_cmpltd";

        private const string firstDiveCompletedKey = "frt_dv_cmpltd";

        private const string firstAfloatCompletedKey = "frt_aflt_cmpltd";

        private const string bathyscapheMoveCompletedKey = "bthscph_mv_cmpltd";

        private const string resourcesMessagesShowedKey = "rsrcs_mssgs_shwd";

        private const string resourcesCollectedKey = "rsrcs_cllctd";

        private const string saleOfResourcePartCompletedKey = "sl_of_rsrc_prt_cmpltd";

        private const string licenseOfDetailPartCompletedKey = "lcns_of_dtl_prt_cmpltd";

        private const string craftOfDetailPartCompletedKey = "crft_of_dtl_prt_cmpltd";

        private const string instalOfDetailPartCompletedKey = "instl_of_dtl_prt_cmpltd";

        private const string basicTutorialCompletedKey = "bsc_ttrl_cmpltd";
        private const string questsAppearCompletedKey = "qsts_appr_cmpltd";
        private const string newBathyscapheGiftCompletedKey = "nw_bthscph_gft_cmpltd";
        private const string newBathyscapheLicenseCompletedKey = "nw_bthscph_lcns_cmpltd";
        private const string newBathyscapheCraftCompletedKey = "nw_bthscph_craft_cmpltd";
        private const string newBathyscapheTutorialCompletedKey = "nw_bthscph_ttrl_cmpltd";

        public bool FirstSceneCompleted { get; set; }

        public bool FirstDiveCompleted { get; set; }

        public bool FirstAfloat { get; set; }

        public bool BathyscapheMoveCompleted { get; set; }

        private bool resourcesMessagesShowed;
        private bool resourcesCollected;
        /// <summary>
        /// Assigning the current value does nothing; changing to true emits once on
        /// onResourcesMessagesShowed, while changing to false updates silently.
        /// </summary>
        public bool ResourcesMessagesShowed
        {
            get
            {
                return resourcesMessagesShowed;
            }
            set
            {
                if (this.resourcesMessagesShowed == value)
                {
                    return;
                }
                this.resourcesMessagesShowed = value;
                if (value)
                {
                    this.onResourcesMessagesShowed.OnNext(null);
                }
            }
        }

        /// <summary>
        /// Same change-only rule: a second assignment of true emits nothing, so a subscriber sees
        /// one event per false-to-true transition.
        /// </summary>
        public bool ResourcesCollected
        {
            get
            {
                return resourcesCollected;
            }
            set
            {
                if (this.resourcesCollected == value)
                {
                    return;
                }
                this.resourcesCollected = value;
                if (value)
                {
                    this.onResourcesCollected.OnNext(null);
                }
            }
        }

        public bool SaleOfResourcePartCompleted { get; set; }

        public bool LicenseOfDetailPartCompleted { get; set; }

        public bool CraftOfDetailPartCompleted { get; set; }

        public bool InstalOfDetailPartCompleted { get; set; }

        private bool basicTutorialCompleted;
        /// <summary>
        /// Also emits only on a false-to-true change, which can come from the explicit step method
        /// as well as from TutorialManager's startup inference or SkipBaseTutorial.
        /// </summary>
        public bool BasicTutorialCompleted
        {
            get
            {
                return basicTutorialCompleted;
            }
            set
            {
                if (this.basicTutorialCompleted == value)
                {
                    return;
                }
                this.basicTutorialCompleted = value;
                if (value)
                {
                    this.onBasicTutorialCompleted.OnNext(null);
                }

            }
        }

        /// <summary>
        /// Not included in ToJSON or InitializeFromSave, so it is false after every load.
        /// </summary>
        public bool QuestsAppearOnProcess { get; set; }

        public bool QuestsAppearCompleted { get; set; }

        public bool NewBathyscapheGiftCompleted { get; set; }
        public bool newBathyscapheLicenseCompleted;
        /// <summary>
        /// Same change-only rule as the other notifying flags; TutorialManager sets it from the
        /// unlock event, the step method and the startup inference.
        /// </summary>
        public bool NewBathyscapheLicenseCompleted
        {
            get
            {
                return newBathyscapheLicenseCompleted;
            }
            set
            {
                if (this.newBathyscapheLicenseCompleted == value)
                {
                    return;
                }
                this.newBathyscapheLicenseCompleted = value;
                if (value)
                {
                    this.onNewBathyscapheLicenseCompleted.OnNext(null);
                }
            }
        }

        public bool NewBathyscapheCraftCompleted { get; set; }

        public bool NewBathyscapheTutorialCompleted { get; set; }

        /// <summary>
        /// The subjects are created by field initializers before the constructor body runs, so
        /// setters can already call OnNext while loading. Those early events reach no one, because
        /// nothing can have subscribed yet and a Subject does not replay.
        /// </summary>
        private Subject<Null> onResourcesMessagesShowed = new Subject<Null>();
        public IObservable<Null> OnResourcesMessagesShowed => this.onResourcesMessagesShowed;
        private Subject<Null> onResourcesCollected = new Subject<Null>();
        public IObservable<Null> OnResourcesCollected => this.onResourcesCollected;
        private Subject<Null> onBasicTutorialCompleted = new Subject<Null>();
        public IObservable<Null> OnBasicTutorialCompleted => this.onBasicTutorialCompleted;
        private Subject<Null> onNewBathyscapheLicenseCompleted = new Subject<Null>();
        public IObservable<Null> OnNewBathyscapheLicenseCompleted => this.onNewBathyscapheLicenseCompleted;


        /// <summary>
        /// IsFirstLaunch takes precedence over saveData: on first launch any passed data is
        /// ignored. The explicit false assignments equal the defaults, so the notifying setters
        /// take their no-op path and emit nothing.
        /// </summary>
        public TutorialState(bool IsFirstLaunch, JSONNode saveData)
        {
            if (IsFirstLaunch)
            {
                this.FirstSceneCompleted = false;
                this.FirstDiveCompleted = false;
                this.FirstAfloat = false;
                this.BathyscapheMoveCompleted = false;
                this.ResourcesMessagesShowed = false;
                this.ResourcesCollected = false;
                this.SaleOfResourcePartCompleted = false;
                this.LicenseOfDetailPartCompleted = false;
                this.CraftOfDetailPartCompleted = false;
                this.InstalOfDetailPartCompleted = false;
                this.BasicTutorialCompleted = false;
                this.QuestsAppearCompleted = false;
                this.NewBathyscapheGiftCompleted = false;
                this.NewBathyscapheLicenseCompleted = false;
                this.NewBathyscapheCraftCompleted = false;
                this.NewBathyscapheTutorialCompleted = false;
            }
            else
            {
                this.InitializeFromSave(saveData);
            }
        }


        /// <summary>
        /// Reads each flag by its key; with SimpleJSON a missing key reads as false, so a save
        /// lacking a key loads that flag as not completed.
        /// </summary>
        private void InitializeFromSave(JSONNode saveData)
        {
            this.FirstSceneCompleted = saveData[firstSceneCompletedKey].AsBool;
            this.FirstDiveCompleted = saveData[firstDiveCompletedKey].AsBool;
            this.FirstAfloat = saveData[firstAfloatCompletedKey].AsBool;
            this.BathyscapheMoveCompleted = saveData[bathyscapheMoveCompletedKey].AsBool;
            this.ResourcesMessagesShowed = saveData[resourcesMessagesShowedKey].AsBool;
            this.ResourcesCollected = saveData[resourcesCollectedKey].AsBool;
            this.SaleOfResourcePartCompleted = saveData[saleOfResourcePartCompletedKey].AsBool;
            this.LicenseOfDetailPartCompleted = saveData[licenseOfDetailPartCompletedKey].AsBool;
            this.CraftOfDetailPartCompleted = saveData[craftOfDetailPartCompletedKey].AsBool;
            this.InstalOfDetailPartCompleted = saveData[instalOfDetailPartCompletedKey].AsBool;
            this.BasicTutorialCompleted = saveData[basicTutorialCompletedKey].AsBool;
            this.QuestsAppearCompleted = saveData[questsAppearCompletedKey].AsBool;
            this.NewBathyscapheGiftCompleted = saveData[newBathyscapheGiftCompletedKey].AsBool;
            this.NewBathyscapheLicenseCompleted = saveData[newBathyscapheLicenseCompletedKey].AsBool;
            this.NewBathyscapheCraftCompleted = saveData[newBathyscapheCraftCompletedKey].AsBool;
            this.NewBathyscapheTutorialCompleted = saveData[newBathyscapheTutorialCompletedKey].AsBool;
        }

        /// <summary>
        /// Builds a fresh JSONObject on every call, and bool values convert implicitly to JSON
        /// booleans. QuestsAppearOnProcess is left out.
        /// </summary>
        public JSONNode ToJSON()
        {
            return new JSONObject
            {
                [firstSceneCompletedKey] = this.FirstSceneCompleted,
                [firstDiveCompletedKey] = this.FirstDiveCompleted,
                [firstAfloatCompletedKey] = this.FirstAfloat,
                [bathyscapheMoveCompletedKey] = this.BathyscapheMoveCompleted,
                [resourcesMessagesShowedKey] = this.ResourcesMessagesShowed,
                [resourcesCollectedKey] = this.ResourcesCollected,
                [saleOfResourcePartCompletedKey] = this.SaleOfResourcePartCompleted,
                [licenseOfDetailPartCompletedKey] = this.LicenseOfDetailPartCompleted,
                [craftOfDetailPartCompletedKey] = this.CraftOfDetailPartCompleted,
                [instalOfDetailPartCompletedKey] = this.InstalOfDetailPartCompleted,
                [basicTutorialCompletedKey] = this.BasicTutorialCompleted,
                [questsAppearCompletedKey] = this.QuestsAppearCompleted,
                [newBathyscapheGiftCompletedKey] = this.NewBathyscapheGiftCompleted,
                [newBathyscapheLicenseCompletedKey] = this.NewBathyscapheLicenseCompleted,
                [newBathyscapheCraftCompletedKey] = this.NewBathyscapheCraftCompleted,
                [newBathyscapheTutorialCompletedKey] = this.NewBathyscapheTutorialCompleted
            };
        }
    }
}
