/*
 * Drives the store-screen tutorial pointers for two flows chosen from tutorial state. In the basic
 * flow it waits for the details list to fill and finds the required detail. On each state change
 * of that detail it points at the license, craft or install button, checked in that order. In the
 * new bathyscaphe flow it shows a license message and points at the bathyscaphe store tab, then
 * the license and craft buttons, chaining steps through pointer callbacks and an unlock
 * subscription. The nav bar is hidden while a tutorial message is up and shown again when the
 * player continues.
 */
using System;
using System.Collections.Generic;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using DrasaRa.Bathyscapher.Presentation.UI.Screens.Store;
using DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.BathyscapheStore;
using DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.DetailsStore;
using DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.Info;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Tutorial
{
    public class TutorialStoreScreenController : MonoBehaviour
    {
        #region Inspector

        [SerializeField]
        private StoreScreen                 storeScreen;
        [SerializeField]
        private SchemePartController        detailButton;
        [SerializeField]
        private Button                      bathyscapheStoreButton;
        [SerializeField]
        private GameObject                  bathyscapheStoreArrow;
        [SerializeField]
        private DetailsListController       detailsListController;
        [SerializeField]
        private BathyscapheStorePanel       bathyscapheStorePanel;

        [SerializeField]
        private string textKeyCraftOfDetailPart;
        [SerializeField]
        private string textKeyNewBathyscapheLicensePart1;
        [SerializeField]
        private string textKeyNewBathyscapheLicensePart2;

        [SerializeField]
        private ScrollRect scrollRect;
        [SerializeField]
        private ScrollHeaderClipper scrollHeaderClipper;

        #endregion

        private TutorialManager tutorialManager;
        private ScreenSystem screenSystem;
        private BathyscapheModule module;

        /// <summary>
        /// List item of the detail whose Id matches the tutorial base data; it is set when the list
        /// is filled.
        /// </summary>
        private NotInstalledDetailListItem neededDetail;

        private IDisposable detailItemsSub;
        private IDisposable craftBathyscapheSub;

        /// <summary>
        /// Set only when the license pointer was shown in this session, so the craft message
        /// follows a license purchase; otherwise the craft pointer appears with no message.
        /// </summary>
        private bool showCraftMessage;

        [Inject]
        private void Inject(TutorialManager tutorialManager,
                            ScreenSystem screenSystem,
                            IGamingManager gaming)
        {
            this.tutorialManager = tutorialManager;
            this.screenSystem = screenSystem;
            module = gaming.State.BathyscapheModule;
        }

        private void Awake()
        {
            // With both tutorials done there is nothing to guide, so the object is removed.
            if (tutorialManager.State.BasicTutorialCompleted &&
                tutorialManager.State.NewBathyscapheTutorialCompleted)
            {
                Destroy(gameObject);
                return;
            }

            // Active when the basic tutorial is pending, or when the gift step is done but the new
            // bathyscaphe tutorial is not.
            gameObject.SetActive(!tutorialManager.State.BasicTutorialCompleted ||
                                (tutorialManager.State.NewBathyscapheGiftCompleted && !tutorialManager.State.NewBathyscapheTutorialCompleted));

            if (!tutorialManager.State.BasicTutorialCompleted)
            {
                // The basic flow starts from this list-filled event rather than from Start.
                detailItemsSub = detailsListController.OnDetailItemsListFilled.Subscribe(OnDetailItemsListFilled);
            }
        }

        private void OnDestroy()
        {
            RxUtils.SafeUnsubscribe(ref detailItemsSub);
            RxUtils.SafeUnsubscribe(ref craftBathyscapheSub);
        }

        private void Start()
        {
            if (!tutorialManager.State.BasicTutorialCompleted)
            {
                // Clicking the pointer forwards a click to the scheme part through its pointer
                // click handler, with no event data.
                screenSystem.ShowTutorialPointer(detailButton.gameObject, () =>
                {
                    ((UnityEngine.EventSystems.IPointerClickHandler)detailButton).OnPointerClick(null);
                });
            }
            else if(tutorialManager.State.NewBathyscapheGiftCompleted)
            {
                if (!tutorialManager.State.NewBathyscapheLicenseCompleted)
                {
                    // The nav bar stays hidden while the first license message is up; OpenStore
                    // shows it again.
                    storeScreen.SetNavBarVisible(false);

                    List<string> texts = new List<string>();

                    var str = LocalizationUtils.Instance.GetString(textKeyNewBathyscapheLicensePart1);
                    texts.Add(str.ToUpperInvariant());

                    screenSystem.ShowTutorialMessage(texts, OpenStore);
                }
                else
                {
                    OpenStore();
                }
            }
        }

        private void OnDetailItemsListFilled(List<NotInstalledDetailListItem> detailItems)
        {
            // Handled once, so later refills of the list don't re-run the search.
            RxUtils.SafeUnsubscribe(ref detailItemsSub);

            foreach (var item in detailItems)
            {
                if (item.Detail.Id == tutorialManager.BaseData.neededDetail)
                {
                    neededDetail = item;
                    break;
                }
            }

            // The current state is evaluated right away, then again on every state change of the
            // detail.
            DetailStateChanged(neededDetail);
            neededDetail.OnDetailStateChanged.Subscribe(DetailStateChanged).AddTo(this);
        }

        private void DetailStateChanged(NotInstalledDetailListItem detail)
        {   
            // Each step method returns true when it claims the current step, so at most one
            // pointer is shown and the later steps wait.
            if(LicenseOfDetailPartCompleted())
            {
                return;
            }

            if(CraftOfDetailPartCompleted())
            {
                return;
            }

            if(InstalOfDetailPartCompleted())
            {
                return;
            }
        }

        /// <summary>
        /// Returns false once the license step is done; otherwise points at the detail's
        /// BuySoftButton and marks that the craft message should follow.
        /// </summary>
        private bool LicenseOfDetailPartCompleted()
        {
            if (tutorialManager.State.LicenseOfDetailPartCompleted)
            {
                return false;
            }              

            var button = neededDetail.LicenseController.BuySoftButton;
            screenSystem.ShowTutorialPointer(button.gameObject, () => { button.onClick.Invoke(); });
            showCraftMessage = true;

            return true;
        }

        private bool CraftOfDetailPartCompleted()
        {
            if (tutorialManager.State.CraftOfDetailPartCompleted)
            {
                return false;
            }

            // Until the detail reaches the Craft state this still returns true with nothing shown,
            // which keeps the install step from running early; the next state change checks again.
            if (neededDetail.State == NotInstalledDetailListItem.ItemState.Craft)
            {
                if(showCraftMessage)
                {
                    List<string> texts = new List<string>();

                    var str1 = LocalizationUtils.Instance.GetString(textKeyCraftOfDetailPart);
                    // The message is formatted with the caption of the second needed resource.
                    var str2 = LocalizationUtils.Instance.GetString(tutorialManager.ResourceCheker.NeededResources[1].Resource.CaptionKey);

                    string str = string.Format(str1, str2);
                    texts.Add(str.ToUpperInvariant());

                    screenSystem.ShowTutorialMessage(texts, CraftOfDetailPointer);
                    storeScreen.SetNavBarVisible(false);
                }
                else
                {
                    CraftOfDetailPointer();
                }
            }

            return true;
        }

        private bool InstalOfDetailPartCompleted()
        {
            // Skipped when the step is recorded as done or the detail already reports Installed.
            if (tutorialManager.State.InstalOfDetailPartCompleted || neededDetail.State == NotInstalledDetailListItem.ItemState.Installed)
            {
                return false;
            }

            var button = neededDetail.CraftedController.InstallButton;
            screenSystem.ShowTutorialPointer(button.gameObject, () => { button.onClick.Invoke(); });

            return true;
        }

        private void CraftOfDetailPointer()
        {
            storeScreen.SetNavBarVisible(true);

            var rectTransform = scrollRect.content;
            // Scrolls the list content from its current y to the negated header clipper offset
            // over 0.5 s, applying each tweened value through UpdateContentPosition.
            LeanTween.value(gameObject, UpdateContentPosition, rectTransform.anchoredPosition.y, -scrollHeaderClipper.offset, 0.5f);

            var craftButton = neededDetail.CraftController.CraftResourceButton;
            screenSystem.ShowTutorialPointer(craftButton.gameObject, () => { craftButton.onClick.Invoke(); });
        }

        private void UpdateContentPosition(float value)
        {
            scrollRect.content.anchoredPosition = new Vector2(scrollRect.content.anchoredPosition.x, value);
        }

        private void OpenStore()
        {
            storeScreen.SetNavBarVisible(true);

            // Before the license is bought, the store tab pointer leads to a message; afterwards
            // it opens the tab and goes straight to the craft pointer.
            if (!tutorialManager.State.NewBathyscapheLicenseCompleted)
            {
                screenSystem.ShowTutorialPointer(bathyscapheStoreArrow, ShowLicenseMessage);
            }
            else
            {
                screenSystem.ShowTutorialPointer(bathyscapheStoreArrow, () =>
                {
                    bathyscapheStoreButton.onClick.Invoke();
                    CraftBathyscaphe();
                });
            }
        }

        private void ShowLicenseMessage()
        {
            // Opens the bathyscaphe store tab, then shows the second license message with the nav
            // bar hidden; continuing leads to BuyLicenseBathyscaphe.
            bathyscapheStoreButton.onClick.Invoke();

            List<string> texts = new List<string>();

            var str = LocalizationUtils.Instance.GetString(textKeyNewBathyscapheLicensePart2);
            texts.Add(str.ToUpperInvariant());

            screenSystem.ShowTutorialMessage(texts, BuyLicenseBathyscaphe);
            storeScreen.SetNavBarVisible(false);
        }

        private void BuyLicenseBathyscaphe()
        {
            storeScreen.SetNavBarVisible(true);

            var licenseButton = bathyscapheStorePanel.CenterItem.LicenseContainer.SoftButton;
            // Subscribed before the pointer is shown, so the unlock caused by the license click
            // moves the tutorial on to crafting.
            craftBathyscapheSub = module.OnBathyscapheUnlocked.Subscribe(_ => CraftBathyscaphe());

            screenSystem.ShowTutorialPointer(licenseButton.gameObject, () => { licenseButton.onClick.Invoke(); });
        }

        private void CraftBathyscaphe()
        {
            // Dropping the unlock subscription keeps a later unlock from showing the craft pointer
            // again.
            RxUtils.SafeUnsubscribe(ref craftBathyscapheSub);

            var craftButton = bathyscapheStorePanel.CenterItem.CraftContainer.CraftResourceButton;
            // The final click hides the nav bar, forwards the craft click and deactivates this
            // controller, which ends the flow.
            screenSystem.ShowTutorialPointer(craftButton.gameObject, () =>
            {
                storeScreen.SetNavBarVisible(false);
                craftButton.onClick.Invoke();
                gameObject.SetActive(false);
            });
        }
    }
}
