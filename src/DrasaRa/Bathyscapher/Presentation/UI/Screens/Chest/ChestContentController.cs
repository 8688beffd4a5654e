/*
 * Builds a swipeable set of chest reward pages, one for each reward kind present, and keeps
 * navigation in step with a ScrollPaginator. SetReward creates the pages through CreatePage, which
 * pairs each page with a page-point indicator and appends it to pageRewardItems. SwapPage then
 * keeps currentIndex, the indicators and the arrows consistent. A detail reward's sprite comes
 * from an asset bundle loaded asynchronously: LoadBundle requests it, OnBundleLoadFinished keeps
 * the result only if it is still current and the controller is not disposed, and ApplyDetailSprite
 * takes the sprite and releases the bundle. Inject supplies the services that SetReward and
 * LoadBundle rely on, and atlas sprites are assigned only once Awake has fetched the atlas.
 */
using System;
using System.Collections.Generic;
using TorroLor;
using TorroLor.Bundler;
using TorroLor.GameCore.Graphic;
using DrasaRa.Common;
using DrasaRa.Bathyscapher.Model.Core;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Chests;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.ViewModel;
using DrasaRa.Bathyscapher.ViewModel.Amounts;
using I2.Loc;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Additional;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Chest
{
    public class ChestContentController : MonoBehaviour
    {
        /// <summary>
        /// Only the {0} slot exists, so both places take the first format argument; visual id 7
        /// gives ".../bathyscaphe_7/bathyscaphe_7.png".
        /// </summary>
        private const string detailsPathTemplate = "Assets/Atlases/PreviewDetails/bathyscaphe_{0}/bathyscaphe_{0}.png";

        /// <summary>
        /// Alpha an arrow fades to while there is a page in its direction; at either end the arrow
        /// fades to 0 instead.
        /// </summary>
        [SerializeField] private float arrowAlpha = 0.18f;
        /// <summary>
        /// Alpha given to a detail icon when the detail is still locked on the bathyscaphe.
        /// </summary>
        [SerializeField] private float detailAlpha = 0.3f;

        [SerializeField] private GameObject pageReward;
        [SerializeField] private GameObject pagePoint; 
        [SerializeField] private GameObject pagesContent; 
        [SerializeField] private GameObject pagePointsContent; 
        [SerializeField] private Button leftButton; 
        [SerializeField] private Button rightButton; 
        [SerializeField] private Image arrowLeft; 
        [SerializeField] private Image arrowRight; 

        [SerializeField] private ScrollPaginator scrollPaginator;
        
        [SerializeField] private RectTransform background;
        
        [SerializeField] private string softCurrencySpriteName;
        [SerializeField] private string hardCurrencySpriteName;
        [SerializeField] private string keySpriteName;
        [SerializeField] private string teleportSpriteName;
        [SerializeField] private string recipeSpriteName;
        [SerializeField] private string effectSpriteName;
        
        /// <summary>
        /// Holds the click subscriptions made in Awake; released in OnDestroy.
        /// </summary>
        private CompositeDisposable   subsription   = new CompositeDisposable();
        private ResourceIconContainer     resourceIconContainer;
        private BundlerManager        bundler;
        private BundleConfiguration   bathyscaphesBundleConfig;
        /// <summary>
        /// Bundle most recently requested by LoadBundle; a load result for any other info object is
        /// discarded.
        /// </summary>
        private BundleInfo            currentBundleInfo;
        /// <summary>
        /// Held only between load completion and sprite extraction; UnloadBundle releases it and
        /// sets it back to null.
        /// </summary>
        private IBundleProxy          currentBundle;
        private BathyscapheModule     module;
        private GameConfiguration     gameConfiguration;

        /// <summary>
        /// One entry per created page in creation order, so an entry's position is the page index
        /// used by SwapPage and the move methods.
        /// </summary>
        private List<PageRewardView>  pageRewardItems = new List<PageRewardView>();
        /// <summary>
        /// Detail and page waiting for the bundle callback; both are set together when a detail
        /// reward is built.
        /// </summary>
        private Detail                detailToShow;
        private PageRewardView        detailPage;

        /// <summary>
        /// Index of the selected page; only SwapPage changes it.
        /// </summary>
        private int  currentIndex;
        /// <summary>
        /// Makes Dispose run once, and makes a bundle that arrives late be released instead of
        /// used.
        /// </summary>
        private bool disposed;


        /// <summary>
        /// Stays null until the bundle has loaded and a sprite with the matching name is found.
        /// </summary>
        public Sprite DetailSprite { get; private set; }

        /// <summary>
        /// True when the rewarded detail is locked on the bathyscaphe; stays false when there is no
        /// detail reward.
        /// </summary>
        public bool isRecipe { get; private set; }
        
        /// <summary>
        /// Set only when the reward contains a detail; otherwise keeps its default of 0.
        /// </summary>
        public int DetailRewardId { get; private set; }

        private RectTransform rectTransform;
        private RectTransform RectTransform
        {
            get
            {
                return rectTransform ?? (rectTransform = GetComponent<RectTransform>());
            }
        }

        /// <summary>
        /// The module reference is captured once here, and LoadBundle reads its current Bathyscaphe
        /// at the time it is called.
        /// </summary>
        [Inject]
        private void Inject(ResourceIconContainer resourceIconContainer, GameController game, BundlerManager bundler, IBundleConfiguration bundleConfig, GameConfiguration gameConfiguration)
        {
            this.gameConfiguration        = gameConfiguration;
            this.resourceIconContainer    = resourceIconContainer;
            this.bundler                  = bundler;
            this.bathyscaphesBundleConfig = bundleConfig.BathyscapheConfiguration;
            module                        = game.GamingManager.State.BathyscapheModule;
        }

        private TorroLor.Resolutor.Atlas atlas;
        /// <summary>
        /// Clicks only ask the paginator to move, while currentIndex and the arrows change through
        /// SwapPage. The atlas may be null, and every atlas sprite assignment below checks for
        /// that.
        /// </summary>
        private void Awake()
        {
            leftButton.OnClickAsObservable().Subscribe(MoveToLeft) .AddTo(subsription);
            rightButton.OnClickAsObservable().Subscribe(MoveToRight).AddTo(subsription);
            atlas = UICache.Instance.TakeAtlas("game");
        }

        private void OnDestroy()
        {
            // Click subscriptions are dropped first, then Dispose releases any bundle still held.
            RxUtils.SafeUnsubscribe(ref subsription);
            Dispose();
        }

        /// <summary>
        /// A second call returns at once; after the first, a bundle that is still loading is
        /// unloaded when it arrives.
        /// </summary>
        public virtual void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            
            UnloadBundle();
        }

        /// <summary>
        /// Pages are added in the order of the checks below; a reward with keys, hard currency and
        /// a detail yields pages 0, 1 and 2 in that order. Each call adds more pages and another
        /// page-selected subscription.
        /// </summary>
        public void SetReward(ChestReward reward, Bathyscaphe bathyscaphe)
        {
            // Page changes reported by the paginator run SwapPage, which updates the indicators
            // and arrows.
            scrollPaginator.OnPageSelected.AsObservable().Subscribe(SwapPage);
            if (reward.HasKeysReward)
            {
                var pageReward = CreatePage(); 
                pageReward.centerText.text = reward.Keys.ToString();
                if (atlas != null)
                {
                    pageReward.icon.sprite     = atlas[keySpriteName];
                }
            }
            
            if (reward.HasSoftCurrencyReward)
            {
                var pageReward = CreatePage(); 
                pageReward.centerText.text = reward.SoftCurrency.ToPrettyString();
                if (atlas != null)
                {
                    pageReward.icon.sprite     = atlas[softCurrencySpriteName];
                }
            }

            if (reward.HasTeleportReward)
            {
                var pageReward = CreatePage(); 
                // Teleport pages hide the centre number and show a localized duration in the
                // bottom text instead.
                pageReward.centerText.gameObject.SetActive(false);
                pageReward.bottomTextLine.SetActive(false);
                pageReward.bottom.SetActive(true);
                pageReward.bottomText.PrimaryTermModifier = Localize.TermModification.ToUpper;
                // The helper returns a localization key and a count; the count fills parameter "0"
                // of that term.
                var telepIime = TimeUtils.SecondsToTimedMessage(reward.TeleportSeconds);
                pageReward.bottomTextL10nParams.SetParameterValue("0",telepIime.valueCount.ToString());
                pageReward.bottomText.SetTerm(telepIime.key);
                pageReward.teleportText.SetActive(true);
                if (atlas != null)
                {
                    pageReward.icon.sprite     = atlas[teleportSpriteName];
                }
            }

            if (reward.HasEffectReward)
            {
                var pageReward = CreatePage(); 
                // Effect pages show only a fixed localized label, with no amount.
                pageReward.centerText.gameObject.SetActive(false);
                pageReward.bottomTextLine.SetActive(false);
                pageReward.bottom.SetActive(true);
                pageReward.bottomText.PrimaryTermModifier = Localize.TermModification.ToUpper;
                pageReward.bottomText.SetTerm("GOLD_FOR_TAP");
                
                if (atlas != null)
                {
                    pageReward.icon.sprite     = atlas[effectSpriteName];
                }
            }
            
            if (reward.HasResourceReward)
            {
                var pageReward = CreatePage(); 
                // The centre shows the total of all resources, while the icon comes from only one
                // resource.
                pageReward.centerText.text = reward.ResourcePack.TotalAmount.ToPrettyString();
                // The last non-empty resource. When the list is empty it is null, and the Id read
                // below would throw.
                var lastResource = reward.ResourcePack.NotEmptyResources.Count > 0
                    ? reward.ResourcePack.NotEmptyResources[reward.ResourcePack.NotEmptyResources.Count - 1]
                    : null;

                if (resourceIconContainer.TryGetResourceIcons(lastResource.Id, out var icons))
                {
                    if (atlas != null)
                    {
                        pageReward.icon.sprite = icons.GetRandomInUiSprite();
                    }
                }
                else
                {
                    // With no icons registered for that resource id, the page shows no sprite.
                    pageReward.icon.sprite = null;
                }
            }
            
            if (reward.HasHardCurrencyReward)
            {
                var pageReward = CreatePage(); 
                pageReward.centerText.text = reward.HardCurrency.ToPrettyString();

                if (atlas != null)
                {
                    pageReward.icon.sprite     = atlas[hardCurrencySpriteName];
                }
            }
            
            if (reward.HasDetailReward)
            {
                Detail detail = bathyscaphe.GetDetailWithId(reward.DetailId);
                DetailRewardId = reward.DetailId;
                var pageReward = CreatePage(); 
                // The level badge is coloured by detail type, and the detail's name is used as the
                // localization term.
                pageReward.level.gameObject.SetActive(true);
                pageReward.level.color     =  ColorUtils.FromHex(detail.Type.GetColorByDetailType());
                pageReward.levelText.text  = detail.Level.ToString();
                pageReward.bottom.SetActive(true);
                pageReward.bottomTextLine.SetActive(true);
                pageReward.centerText.gameObject.SetActive(false);
                pageReward.bottomText.PrimaryTermModifier = Localize.TermModification.ToUpper;
                pageReward.bottomText.SetTerm(detail.baseData.name);
                // The sprite needs currentBundle, which is set only in the load callback, so the
                // callback reads it and puts it on this page.
                detailToShow = detail;
                detailPage   = pageReward;
                // The load may finish after SetReward returns; until then the page keeps the icon
                // from the page prefab.
                LoadBundle();
                pageReward.backdropDetail.SetActive(true);
                // For a locked detail the icon is dimmed to detailAlpha. The later sprite
                // assignment replaces only the sprite, so the dimming stays.
                isRecipe=bathyscaphe.IsLockedDetail(detail);
                if (isRecipe)
                {
                    pageReward.recipe.SetActive(true);
                    pageReward.icon.color=new Color(1f,1f,1f,detailAlpha);
                }
            }
            
            
            // With one page there is nothing to navigate: arrows and indicators are hidden, the
            // paginator is disabled and the pages container is moved down by 10.
            if (pageRewardItems.Count == 1)
            {
                
                arrowLeft.enabled = false;
                arrowRight.enabled = false;
                pagePointsContent.SetActive(false);
                pagesContent.GetComponent<RectTransform>().anchoredPosition +=new Vector2(0,-10);
                scrollPaginator.enabled = false;
            }
            else
            {
                // Starting on page 0 disables the left button and fades the left arrow to 0, while
                // the right arrow fades in.
                SwapPage(0);
                scrollPaginator.UpdatePageSize();
            }
        }

        /// <summary>
        /// Chooses the bundle by the visual id of the module's current bathyscaphe. With no config
        /// entry for that id nothing loads and the detail page keeps its prefab icon.
        /// </summary>
        private void LoadBundle()
        {
            int visualId = module.Bathyscaphe.BaseData.visualId;
            currentBundleInfo = bathyscaphesBundleConfig[visualId];
			
            if (currentBundleInfo == null)
            {
                return;
            }
			
            bundler.LoadAssetBundle(currentBundleInfo, OnBundleLoadFinished);
        }

        /// <summary>
        /// A failed load returns with nothing to release. A stale or post-dispose result is
        /// unloaded at once. Otherwise any bundle already held is released before the new one is
        /// stored.
        /// </summary>
        private void OnBundleLoadFinished(BundleLoadInfo loadInfo)
        {
            var loadFailed = loadInfo == null || !loadInfo.Success;

            if (loadFailed)
            {
                return;
            }

            // Compares object identity, so only the exact info from the latest LoadBundle call is
            // accepted.
            if (disposed || !ReferenceEquals(loadInfo.info, currentBundleInfo))
            {
                bundler.UnloadAssetBundle(loadInfo.bundle);
                return;
            }

            UnloadBundle();
            currentBundle = loadInfo.bundle;
            ApplyDetailSprite();
        }

        private void ApplyDetailSprite()
        {
            // Null when the reward had no detail, so there is no page to update.
            if (detailToShow == null)
            {
                return;
            }

            // DetailSprite is set even when there is no atlas; only the page icon depends on the
            // atlas check.
            DetailSprite = GetDetailSprite(detailToShow);
            if (atlas != null)
            {
                detailPage.icon.sprite = DetailSprite;
            }

            // The bundle is released once the sprite is taken rather than held for the life of
            // the screen.
            UnloadBundle();
        }

        /// <summary>
        /// Builds the name visualId-typeValue-level (visual 3, type value 2, level 5 gives "3-2-5")
        /// and returns the first sprite of that name among the sub-assets at the templated path, or
        /// null.
        /// </summary>
        private Sprite GetDetailSprite(Detail detail)
        {
            if (currentBundle == null)
            {
                return null;
            }

            // The visual id comes from the detail's own bathyscaphe config, not from the module's
            // current bathyscaphe.
            int visualId   = gameConfiguration.collections.bathyscaphes.GetById(detail.baseData.bathyscapheId).visualId;
            string name    = $"{visualId}-{(int) detail.Type}-{detail.baseData.level}";
            string pathSel = String.Format(detailsPathTemplate, visualId, visualId);
            var    sprites = currentBundle.LoadAssetsWithSubAssets<Sprite>(pathSel);
			
            foreach (var sprite in sprites)
            {
                if (sprite.name == name)
                {
                    return sprite;
                }
            }

            return null;
        }

        /// <summary>
        /// Also valid when nothing is held; then it only clears the field.
        /// </summary>
        private void UnloadBundle()
        {
            if (currentBundle != null)
            {
                bundler.UnloadAssetBundle(currentBundle);
            }
			
            currentBundle = null;
        }

        /// <summary>
        /// Each page gets its own point under pagePointsContent; only the first page created starts
        /// with an active point.
        /// </summary>
        private PageRewardView CreatePage()
        {  
            var pageObject     = Instantiate(pageReward , pagesContent.transform);
            var pagePointObject = Instantiate(pagePoint , pagePointsContent.transform);

            var pageRewardView = pageObject.GetComponent<PageRewardView>();
            var pagePointView   = pagePointObject.GetComponent<PagePointView>();
            if (pageRewardItems.Count == 0)
            {
                pagePointView.SetPointPageActive();
            }
            else
            {
                pagePointView.SetPointPageInactive();

            }
            // Passes the page its indicator and the background width.
            pageRewardView.SetParametrs(pagePointView, background.sizeDelta.x);
            pageRewardItems.Add(pageRewardView);
            return pageRewardView;
            
        }

        /// <summary>
        /// Called on paginator selection and once from SetReward; index is expected to be within
        /// pageRewardItems.
        /// </summary>
        public void SwapPage(int index)
        {
            currentIndex = index;
            for (int i = 0; i < pageRewardItems.Count; i++)
            {
                if (index == i)
                {
                    pageRewardItems[i].pagePointView.SetPointPageActive();
                }
                else
                {
                    pageRewardItems[i].pagePointView.SetPointPageInactive();

                }
            }

            // At index 0 the left button is disabled and its arrow fades out over 0.2s; at the
            // last index the right side does the same. With one page both happen.
            leftButton.enabled                    = index == 0 ? false            : true;
            LeanTween.alphaGraphic(arrowLeft, index == 0 ? 0 : arrowAlpha, 0.2f );
            rightButton.enabled          = index == (pageRewardItems.Count-1) ? false : true;
            LeanTween.alphaGraphic(arrowRight, index == pageRewardItems.Count-1 ? 0 : arrowAlpha, 0.2f );
        }
        
        
        /// <summary>
        /// currentIndex is not changed here; it changes only when SwapPage runs.
        /// </summary>
        public void MoveToLeft(Unit unit)
        {
            if (currentIndex == 0)
            {
                return;
            }

            scrollPaginator.MoveToIndex(currentIndex - 1, false);
        }
        
        public void MoveToRight(Unit unit)
        {
            if (currentIndex == pageRewardItems.Count - 1)
            {
                return;
            }

            scrollPaginator.MoveToIndex(currentIndex + 1, false);
        }

        /// <summary>
        /// Moves on to the next page and returns true. It returns false with a single page or on
        /// the last page, so false means there is no further page.
        /// </summary>
        public bool GetReward()
        {
            if (pageRewardItems.Count == 1)
            {
                return false;
            }

            if (currentIndex == pageRewardItems.Count - 1)
            {
                return false;
            }

            scrollPaginator.MoveToIndex(currentIndex +  1, false);
            return true;
        }
    }
}
