/*
 * Turns game-state events into short notification messages queued on ShortMessagingManager. Inject
 * reads the storage, rockfall, flag, artifact and bathyscaphe sources from the gaming state, and
 * Awake subscribes to them, so injection has to happen before Awake. New resources, hard
 * rockfalls, collected flags and activated ad artifacts post a message right away. A
 * once-per-second timer runs a scan of bathyscaphes and details every CheckTime ticks. Flags and
 * id lists kept in MessagesProperties stop the scan from repeating a message until its condition
 * has lapsed and then returned.
 */
using System;
using System.Collections.Generic;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Core;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Artifacts;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.Model.Gaming.LocationFlags;
using DrasaRa.Bathyscapher.Model.Gaming.Rockfall;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using DrasaRa.Bathyscapher.Model.Messaging;
using DrasaRa.Bathyscapher.Model.Properties;
using DrasaRa.Bathyscapher.Model.Shoping;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using UniRx;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Notification
{
    public class NotificationMessagesController: MonoBehaviour
    {
        /// <summary>
        /// Seconds between periodic scans, counted in ticks of the global discrete timer rather
        /// than in frame time.
        /// </summary>
        [SerializeField] private float CheckTime = 20;
        private ShortMessagingManager shortMessagingManager;
        private ResourceStorage resourceStorage;
        private RockfallModule rockfallModule;
        private TutorialManager tutorialManager;
        private LocationFlagsProcessor locationFlagsProcessor;
        private ArtifactProcessor artifactProcessor;
        private ScreenSystem screenSystem;
        private IGamingManager gamingManager;
        private Journey journey;
        private OpeningOfScreensData openingOfScreensData;
        private GlobalDiscreteTimer globalDiscreteTimer;
        private IShopingManager shopingManager;
        private MessagesProperties messagesProperties;
        /// <summary>
        /// Countdown to the next scan. Because it starts at 0, the first tick scans at once: 0 - 1
        /// = -1, which is &lt;= 0.
        /// </summary>
        private float checkTimer = 0;

        /// <summary>
        /// The fields keep the references read here, so Awake subscribes to these exact instances
        /// taken from gamingManager.State and gameController.
        /// </summary>
        [Inject]
        private void Inject(
            ShortMessagingManager messagingManager,
            IGamingManager gamingManager,
            ScreenSystem screenSystem,
            TutorialManager tutorialManager,
            GameConfiguration gameConfiguration,
            GlobalDiscreteTimer globalDiscreteTimer,
            GameController gameController
        )
        {
            this.shortMessagingManager = messagingManager;
            this.resourceStorage = gamingManager.State.BathyscapheModule.ResourceStorage;
            this.rockfallModule = gamingManager.State.Rockfall;
            this.screenSystem = screenSystem;
            this.tutorialManager = tutorialManager;
            this.locationFlagsProcessor = gamingManager.State.Journey.LocationFlagsProcessor;
            this.gamingManager = gamingManager;
            this.artifactProcessor = gamingManager.State.ArtifactProcessor;
            this.journey = gamingManager.State.Journey;
            this.openingOfScreensData = gameConfiguration.data.openingOfScreens;
            this.globalDiscreteTimer = globalDiscreteTimer;
            this.shopingManager = gameController.ShopingManager;
            this.messagesProperties = gameController.PropertiesManager.MessagesProperties;
        }

        private void Awake()
        {
            // AddTo ties each subscription to this component, so destroying the object disposes
            // all of them.
            this.resourceStorage.OnNewResource.Subscribe((Resource _) => OnNewResource()).AddTo(this);
            this.rockfallModule.OnStartHardRockfall.Subscribe((Null _) => OnStartHardRockfall()).AddTo(this);
            this.locationFlagsProcessor.OnCollectedFlagsChange.Subscribe(this.OnNewFlag).AddTo(this);
            this.artifactProcessor.OnActivateArtifact.Subscribe(this.OnActivateArtifact).AddTo(this);
            // Unlocking or crafting a bathyscaphe clears the matching shown flag, so a later scan
            // can announce the next bathyscaphe that becomes available.
            this.gamingManager.State.BathyscapheModule.OnBathyscapheUnlocked.Subscribe((_) => messagesProperties.bathyscapheLicenceShowed = false).AddTo(this);
            this.gamingManager.State.BathyscapheModule.OnBathyscapheCrafted.Subscribe((_) => messagesProperties.bathyscapheCraftShowed = false).AddTo(this);
            // Skip(1) ignores the first value the stream emits. Only a later installation clears
            // the per-detail id lists, which lets the details of the newly installed bathyscaphe
            // be announced again.
            this.gamingManager.State.BathyscapheModule.OnBathyscapheInstalled.Skip(1).Subscribe((_) =>
            {
                messagesProperties.detailsCraftShowed.Clear();
                messagesProperties.detailsLicenceShowed.Clear();
            }).AddTo(this);
            this.globalDiscreteTimer.OnSecondPassed.Subscribe((Null _) => OnSecondPassed()).AddTo(this);
        }
        
        private void OnNewResource()
        {
            // Resource messages are suppressed until the basic tutorial is completed. Once it is,
            // the message's action opens the hold screen.
            if (!this.tutorialManager.State.BasicTutorialCompleted)
            {
                return;
            }
            this.shortMessagingManager.AddMessage(ShortMessageType.NewResource, new Block(this.screenSystem.ShowHold));
        }
        
        private void OnStartHardRockfall()
        {
            this.shortMessagingManager.AddMessage(ShortMessageType.Rockfall);
        }

        private void OnNewFlag(PInt totalCollectedFlags)
        {
            // No message is posted for a total of zero or while a teleport is active.
            if (totalCollectedFlags == 0 || this.gamingManager.TeleportIsActive)
            {
                return;
            }
            Block openMapBlock = new Block(this.screenSystem.ShowMap);
            // The open-map action is offered only once the current meta location id reaches the
            // configured map location. For example, with mapLocation 3 and location 2, the message
            // is still posted but with a null action.
            if (openingOfScreensData.mapLocation > journey.LevelProcessor.MetaLevel.LocationId)
            {
                openMapBlock = null;
            }
            this.shortMessagingManager.AddMessage(ShortMessageType.NewFlag, openMapBlock, showOverAll: true);
        }

        private void OnActivateArtifact(Artifact artifact)
        {
            // Only artifacts marked for ads produce a message; activating any other artifact is
            // ignored.
            if (artifact.baseData.isForAds)
            {
                this.shortMessagingManager.AddMessage(ShortMessageType.AdsArtifact);
            }
        }

        private void OnSecondPassed()
        {
            // With CheckTime 20, the scan runs on the first tick and then every 20 ticks after
            // that.
            checkTimer -= 1;
            if (checkTimer <= 0)
            {
                CheckBathyscaphes();
                CheckDetails();
                checkTimer = CheckTime;
            }
        }

        /// <summary>
        /// Announces a bathyscaphe licence once while the next bathyscaphe to unlock is affordable,
        /// and clears the flag when it is not. This means becoming affordable again produces a new
        /// message. The same edge-triggered logic then applies to whether any not-crafted
        /// bathyscaphe can be crafted from resources.
        /// </summary>
        private void CheckBathyscaphes()
        {
            Bathyscaphe bathyscapheToUnlock = gamingManager.State.BathyscapheModule.BathyscapheToUnlock;
            if (bathyscapheToUnlock != null)
            {
                if (shopingManager.CanSpendSoftCurrency(bathyscapheToUnlock.BaseData.softCost))
                {
                    if (!messagesProperties.bathyscapheLicenceShowed)
                    {
                        this.shortMessagingManager.AddMessage(ShortMessageType.LicenseBathyscaphe, new Block(() =>
                        {
                            this.screenSystem.ShowBathyscapheStore(DetailType.None, showSelectedTab: true);
                        }), showOverAll: true);
                        messagesProperties.bathyscapheLicenceShowed = true;
                    }
                }
                else
                {
                    if (messagesProperties.bathyscapheLicenceShowed)
                    {
                        messagesProperties.bathyscapheLicenceShowed = false;
                    }
                }
            }

            bool haveBathyscapheToCraft = false;
            IList<Bathyscaphe> bathyscaphesToCraft = gamingManager.State.BathyscapheModule.NotCraftedBathyscaphes;
            // Stops at the first craftable bathyscaphe. An empty list leaves the result false.
            for (int i = 0; i < bathyscaphesToCraft.Count; i++)
            {
                if (gamingManager.State.BathyscapheModule.CanCraftBathyscapheByResources(bathyscaphesToCraft[i]))
                {
                    haveBathyscapheToCraft = true;
                    break;
                }
            }
            // Reacts only to changes. A change from craftable to not craftable clears the flag; a
            // change from not craftable to craftable sets it and posts the message. Staying
            // craftable does nothing.
            if (messagesProperties.bathyscapheCraftShowed)
            {
                if (!haveBathyscapheToCraft)
                {
                    messagesProperties.bathyscapheCraftShowed = false;
                }
            }
            else
            {
                if (haveBathyscapheToCraft)
                {
                    messagesProperties.bathyscapheCraftShowed = true;
                    this.shortMessagingManager.AddMessage(ShortMessageType.CraftBathyscaphe, new Block(() =>
                    {
                        this.screenSystem.ShowBathyscapheStore(DetailType.None, showSelectedTab: true);
                    }), showOverAll: true);
                }
            }
        }

        /// <summary>
        /// Per-detail version of the bathyscaphe check, using id lists instead of single flags. An
        /// id is added when its message is posted and removed when the detail stops qualifying.
        /// Licensing uses soft currency and crafting uses the resource pack, both for details of
        /// the current bathyscaphe.
        /// </summary>
        private void CheckDetails()
        {
            BathyscapheModule bathyscapheModule = gamingManager.State.BathyscapheModule;
            IList<Detail> detailsToUnlock = bathyscapheModule.Bathyscaphe.DetailsToUnlock;
            foreach (Detail detail in detailsToUnlock)
            {
                if (bathyscapheModule.CanUnlockDetailBySoftCurrency(detail))
                {
                    // An id already in the list means that detail's message was posted, so it
                    // stays suppressed until the detail becomes unaffordable.
                    if (!IsHaveThisId(messagesProperties.detailsLicenceShowed, detail.Id))
                    {
                        messagesProperties.detailsLicenceShowed.Add(detail.Id);
                        this.shortMessagingManager.AddMessage(
                            ShortMessageType.LicenceDetail,
                            new Block(() =>
                            {
                                // The foreach variable is a fresh variable on each iteration in
                                // C#, so each posted action opens the store at its own detail's
                                // type.
                                this.screenSystem.ShowBathyscapheStore(detail.Type, showSelectedTab: false);
                            }),
                            showOverAll: true
                        );
                    }
                }
                else
                {
                    // Walks backwards so that RemoveAt does not skip the element that shifts into
                    // the removed slot. Every copy of the id is removed.
                    for (int i = messagesProperties.detailsLicenceShowed.Count - 1; i >= 0; i--)
                    {
                        var shownId = messagesProperties.detailsLicenceShowed[i];
                        if (shownId == detail.Id)
                        {
                            messagesProperties.detailsLicenceShowed.RemoveAt(i);
                        }
                    }
                }
            }

            // Reuses the variable for the second pass over details not yet crafted.
            detailsToUnlock = bathyscapheModule.Bathyscaphe.NotCraftedDetails;
            foreach (Detail detail in detailsToUnlock)
            {
                if (bathyscapheModule.ResourceStorage.CanSpendResourcePack(detail.baseData.craftPack))
                {
                    if (!IsHaveThisId(messagesProperties.detailsCraftShowed, detail.Id))
                    {
                        messagesProperties.detailsCraftShowed.Add(detail.Id);
                        this.shortMessagingManager.AddMessage(
                            ShortMessageType.CraftDetail,
                            new Block(() =>
                            {
                                this.screenSystem.ShowBathyscapheStore(detail.Type, showSelectedTab: false);
                            }),
                            showOverAll: true
                        );
                    }
                }
                else
                {
                    for (int i = messagesProperties.detailsCraftShowed.Count - 1; i >= 0; i--)
                    {
                        var shownId = messagesProperties.detailsCraftShowed[i];
                        if (shownId == detail.Id)
                        {
                            messagesProperties.detailsCraftShowed.RemoveAt(i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear membership test that returns false for an empty list.
        /// </summary>
        private bool IsHaveThisId(IList<int> list, int id)
        {
            foreach (int i in list)
            {
                if (i == id)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
