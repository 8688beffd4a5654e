/*
 * Renders one slot of the lucky wheel. SetParams looks up display settings for the outcome's
 * reward type, fills the texts and icon through one of the Set*Reward helpers, and adds the item
 * to a clone list shared with every other item given the same list. MakeEmpty fades the slot's
 * content out and reveals the triangles; called on one item, it also empties every other item in
 * that list. The atlas from Awake and the injected screenData must both be present before
 * SetParams, because SetIcon reads them for the sprite and its size.
 */
using System.Collections.Generic;
using TorroLor.GameCore.Graphic;
using DrasaRa.Bathyscapher.Model.Gaming.LuckyWheel;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using DrasaRa.Bathyscapher.ViewModel;
using DrasaRa.Bathyscapher.ViewModel.Amounts;
using DrasaRa.Bathyscapher.ViewModel.UI;
using DrasaRa.Common;
using DrasaRa.Common.CameraUtils;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.LuckyWheel
{
    public class LuckyWheelItemController : MonoBehaviour
    {
        [SerializeField]
        private Color whiteColor;
        [SerializeField]
        private Color darkColor;
        [SerializeField]
        private Image icon;
        [SerializeField]
        private LayoutElement iconLayoutElement;
        [SerializeField]
        private Text upText;
        [SerializeField]
        private Text downText;
        [SerializeField]
        private Localize upTextLocalize;
        [SerializeField]
        private CanvasGroup triangles;
        [SerializeField]
        private CanvasGroup main;
        [SerializeField]
        private GameObject divider;
        
        private RectTransform rectTransform;
        private bool isEmpty;
        /// <summary>
        /// Shared list. Every item passed the same list in SetParams holds the same instance, and
        /// that instance includes the item itself.
        /// </summary>
        private List<LuckyWheelItemController> clones; 
        
        
        public RectTransform RectTransform
        {
            get { return rectTransform ?? (rectTransform = GetComponent<RectTransform>()); }
        }

        public bool IsEmpty
        {
            get { return isEmpty; }
        }
        
        private TorroLor.Resolutor.Atlas atlas;
        
        private IScreenData screenData;

        private ResourceIconContainer resourceIconContainer;
        
        private LuckyWheelOutcome outcome;
        public LuckyWheelOutcome Outcome
        {
            get { return outcome; }
        }
        
        public List<LuckyWheelItemController> Clones
        {
            get { return clones; }
        }
        
        private LuckyWheelViewModelContainer luckyWheelOutcomesContainer;
        private LuckyWheelViewModelContainer.ResourceLuckyWheelOutcome resourceOutcome;

        

        [Inject]
        private void Inject(IScreenData screenData)
        {
            this.screenData = screenData;
        }

        private void Awake()
        {
            // Atlas that each SetIcon lookup by resourceOutcome.Icon reads from.
            atlas = UICache.Instance.TakeAtlas("game");
        }

        public void SetParams(LuckyWheelOutcome outcome, LuckyWheelViewModelContainer luckyWheelOutcomesContainer, ResourceIconContainer resourceIconContainer, List<LuckyWheelItemController> clones, bool isDivider)
        {
            // Settings are fetched by the reward base type. The branches below then switch on the
            // Type of the returned settings.
            var resourcesResourceLuckyWheelOutcome = luckyWheelOutcomesContainer.GetByType(outcome.RewardBase.type);

            this.resourceIconContainer = resourceIconContainer;
            this.outcome = outcome;
            this.resourceOutcome = resourcesResourceLuckyWheelOutcome;

            upText.fontSize = resourcesResourceLuckyWheelOutcome.UpTextSize;
            downText.fontSize = resourcesResourceLuckyWheelOutcome.DownTextSize;
            // Upper-cases terms later set through upTextLocalize, as SetSimpleReward and
            // SetTeleportReward do.
            upTextLocalize.PrimaryTermModifier = Localize.TermModification.ToUpper;

            // Sale, Chest and Effect share the simple layout. A Type matching no branch leaves the
            // texts and icon as they were.
            if (resourcesResourceLuckyWheelOutcome.Type == TypeReward.Sale)
            {
                SetSimpleReward();
            } else if (resourcesResourceLuckyWheelOutcome.Type == TypeReward.SoftPPS)
            {
                SetSoftCurrencyPercentageReward();
            }
            else if (resourcesResourceLuckyWheelOutcome.Type == TypeReward.Resource)
            {
                SetResourceReward();
            }
            else if (resourcesResourceLuckyWheelOutcome.Type == TypeReward.Keys)
            {
                SetKeysOrHardCurReward(outcome.RewardBase.keys.ToString());
            }
            else if (resourcesResourceLuckyWheelOutcome.Type == TypeReward.Chest)
            {
                SetSimpleReward();
            }
            else if (resourcesResourceLuckyWheelOutcome.Type == TypeReward.HardCurrency)
            {
                SetKeysOrHardCurReward(outcome.RewardBase.hardCurrency.ToString());
            }
            else if (resourcesResourceLuckyWheelOutcome.Type == TypeReward.Teleport)
            {
                SetTeleportReward();
            }
            else if (resourcesResourceLuckyWheelOutcome.Type == TypeReward.Effect) 
            {
                SetSimpleReward();
            }

            // Hides the lower line when the chosen branch left it empty. Nothing in this class
            // shows it again.
            if (string.IsNullOrEmpty(downText.text)) downText.gameObject.SetActive(false);

            // Triangles stay hidden until MakeEmpty fades them in.
            triangles.alpha = 0;

            GetComponent<Image>().color = whiteColor;

            isEmpty = false;

            // The first item, given null, starts a new list. Later items passed that list join it.
            if (clones == null) this.clones = new List<LuckyWheelItemController>();
            else this.clones = clones;
            
            this.clones.Add(this);

            divider.SetActive(isDivider);
        }
        
        public void MakeEmpty(bool isClone = false)
        {
            // main fades out over 0.2 s, then triangles fade in over 0.2 s, for 0.4 s in total.
            var seq = LeanTween.sequence(true);

            seq.append(LeanTween.alphaCanvas(main, 0, 0.2f));
            seq.append(LeanTween.alphaCanvas(triangles, 1, 0.2f));
            
            // Set immediately, before the fades finish.
            isEmpty = true;
            
            // Clones are called with true, so they do not walk the list again and the recursion
            // stops after one level.
            if (isClone) return;
            
            foreach (var clone in clones)
            {
                if (this == clone) continue;
                
                clone.MakeEmpty(true);
            }
        }

        private void SetKeysOrHardCurReward(string value)
        {
            upText.text = value;
            
            var str = LocalizationUtils.Instance.GetPlural(resourceOutcome.DownText, value);
            
            // GetPlural returns a phrase that includes the number. With value "5" and a phrase
            // such as "5 keys", removing "5" and trimming leaves "keys", shown as "KEYS".
            str = str.Replace(value, string.Empty).Trim();
            
            downText.text = str.ToUpper();
            
            SetIcon(atlas[resourceOutcome.Icon]);
        }

        private void SetSimpleReward()
        {
            upTextLocalize.SetTerm(resourceOutcome.UpText);

            downText.text = LocalizationUtils.Instance.GetString(resourceOutcome.DownText).ToUpper();

            SetIcon(atlas[resourceOutcome.Icon]);
        }

        private void SetTeleportReward()
        {
            upTextLocalize.SetTerm(resourceOutcome.UpText);

            // Converts teleportTime in seconds into a unit key and a count, and the plural lookup
            // picks the matching word form.
            var timed = TimeUtils.SecondsToTimedMessage(outcome.RewardBase.teleportTime);

            downText.text = LocalizationUtils.Instance.GetPlural(timed.key, timed.valueCount.ToString()).ToUpper();

            SetIcon(atlas[resourceOutcome.Icon]);
        }

        private void SetSoftCurrencyPercentageReward()
        {
            // UpText is used as a format string, so its placeholder receives the formatted soft
            // currency amount.
            upText.text = string.Format(resourceOutcome.UpText, AmountUtils.ToPrettyString(outcome.Reward.SoftCurrency));

            downText.text = LocalizationUtils.Instance.GetString(resourceOutcome.DownText).ToUpper();

            SetIcon(atlas[resourceOutcome.Icon]);
        }

        private void SetResourceReward()
        {
            // The caption and icon follow the last non-empty resource in the pack, while the
            // number shows the pack's total amount.
            var notEmptyResources = outcome.Reward.ResourcePack.NotEmptyResources;

            var lastResource = notEmptyResources.Count > 0 ? notEmptyResources[notEmptyResources.Count - 1] : null;
            
            var resourceCaptionKey = lastResource.CaptionKey;
            
            // The key is upper-cased before the lookup, and the looked-up text is upper-cased
            // again for display.
            downText.text = LocalizationUtils.Instance.GetString(resourceCaptionKey.ToUpperInvariant()).ToUpper();

            upText.text = AmountUtils.ToPrettyString(outcome.Reward.ResourcePack.TotalAmount);
            
            ResourceIconContainer.ResourceIcons icons;
            
            if (resourceIconContainer.TryGetResourceIcons(lastResource.Id, out icons))
            {
                // Picks a random sprite from the resource's set. Passing true keeps the current
                // layout size instead of sizing to the sprite.
                SetIcon(icons.GetRandomInUiSprite(), true);
            }
            else
            {
                SetIcon(null);
            }
        }

        private void SetIcon(Sprite sprite, bool notChangeSize = false)
        {
            icon.sprite = sprite;

            // Null sprites and resource icons leave the layout element's minimum size unchanged.
            if (sprite == null || notChangeSize) return;

            // Pixel size is divided by the screen scale. For example, a 128 px sprite at scale 2
            // gets a minimum of 64.
            iconLayoutElement.minHeight = sprite.rect.height / screenData.ScreenScale;
            iconLayoutElement.minWidth = sprite.rect.width / screenData.ScreenScale;
        }
    }
}
