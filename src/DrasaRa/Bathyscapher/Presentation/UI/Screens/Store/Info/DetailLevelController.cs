/*
 * Shows the level of one detail type on the installed bathyscaphe and colours its tile to mark an
 * available upgrade or a maxed detail. It rebinds on module install events, then listens to that
 * bathyscaphe's detail installs filtered to its type; each refresh updates the text, the max mark
 * and the background. While enabled, a global one-second timer rechecks availability every
 * updateRate ticks, so changes in affordability show without an install event. Border sprites come
 * from the cached "game" atlas in Awake.
 */
using System;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Core;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.Model.Shoping;
using TorroLor.GameCore.Graphic;
using TorroLor.Resolutor;
using DrasaRa.Common;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.Info
{
    public class DetailLevelController : MonoBehaviour
    {
        [Header("Объекты сцены")]
        [SerializeField] private DetailType detailType;
        [SerializeField] private Text levelText;
        [SerializeField] private GameObject maxLevelMark;
        [SerializeField] private Image background;
        [SerializeField] private Image border;
        
        [Header("Параметры")]
        [SerializeField] private string defaultBorderName;
        [SerializeField] private string updateBorderName;
        [SerializeField] private Color defaultColor = ColorUtils.FromHex(0xD6D9E0FF);
        [SerializeField] private Color maxLevelColor = ColorUtils.FromHex(0x05315AFF);
        [SerializeField] private Color updateColor = ColorUtils.FromHex(0xF23636FF);
        /// <summary>
        /// Seconds between timed rechecks, counted down through updateCounter.
        /// </summary>
        [SerializeField] private int updateRate = 3;

        private Sprite defaultBorder;
        private Sprite updateBorder;

        private GlobalDiscreteTimer timer;
        private IShopingManager shopingManager;
        private BathyscapheModule module;
        
        private Bathyscaphe bathyscaphe;
        private Detail detail;

        /// <summary>
        /// Every UpdateBackground resets it to updateRate, so an install-driven refresh also
        /// postpones the next timed one.
        /// </summary>
        private int updateCounter;

        private IDisposable moduleSub;
        private IDisposable bathyscapheSub;
        private IDisposable timerSub;
        
        [Inject]
        private void Inject(GameController gameController, GlobalDiscreteTimer timer)
        {
            this.timer = timer;
            this.shopingManager = gameController.ShopingManager;
            this.module = gameController.GamingManager.State.BathyscapheModule;
        }

        private void Awake()
        {
            // With no atlas, both border sprites stay null.
            this.SetupSprites(UICache.Instance.TakeAtlas("game"));
            this.moduleSub = this.module.OnBathyscapheInstalled.Subscribe(this.OnBathyscapheInstalled);
            
            // Bound directly so the tile reflects the bathyscaphe already installed.
            this.OnBathyscapheInstalled(this.module.Bathyscaphe);
            // UpdateByTime returns early while no detail or bathyscaphe is bound.
            this.UpdateByTime(null);
        }

        private void OnDestroy()
        {
            RxUtils.SafeUnsubscribe(ref this.moduleSub);
            RxUtils.SafeUnsubscribe(ref this.bathyscapheSub);
            RxUtils.SafeUnsubscribe(ref this.timerSub);
        }

        private void OnEnable()
        {
            RxUtils.SafeUnsubscribe(ref this.timerSub);
            // The filter decrements updateCounter on each second and lets the tick through once it
            // reaches zero or below. With updateRate 3, UpdateByTime runs on the third second
            // after the last refresh.
            this.timerSub = this.timer.OnSecondPassed
                .Where(_ => (this.updateCounter -= 1) <= 0)
                .Subscribe(this.UpdateByTime);
            
            // Refreshes at once, since the timer was not subscribed while the component was
            // disabled.
            this.UpdateBackground();
        }

        private void OnDisable()
        {
            RxUtils.SafeUnsubscribe(ref this.timerSub);
        }
        
        private void SetupSprites(Atlas atlas)
        {
            if (atlas == null)
                return;

            this.defaultBorder = atlas[this.defaultBorderName];
            this.updateBorder = atlas[this.updateBorderName];
        }
        
        private void OnBathyscapheInstalled(Bathyscaphe bathyscaphe)
        {
            // Drops the previous bathyscaphe's subscription before binding the new one.
            RxUtils.SafeUnsubscribe(ref this.bathyscapheSub);

            this.bathyscaphe = bathyscaphe;
            this.bathyscapheSub = bathyscaphe.OnDetailInstalled
                .Where(d => d.Type == this.detailType)
                .Subscribe(this.OnDetailUpdated);
            
            // Shows the already installed detail of this type straight away.
            this.OnDetailUpdated(bathyscaphe.GetInstalledDetail(this.detailType));
        }

        private void OnDetailUpdated(Detail detail)
        {
            this.detail = detail;

            this.levelText.text = detail.Level.ToString();
            this.maxLevelMark.SetActive(this.bathyscaphe.IsDetailFullyUpgraded(detail.Type));
            // The level text and the max mark are never shown together.
            this.levelText.gameObject.SetActive(!this.maxLevelMark.activeSelf);
            
            this.UpdateBackground();
        }
        
        private void UpdateByTime(Null _)
        {
            if(this.detail == null || this.bathyscaphe == null)
                return;
            
            this.UpdateBackground();
        }
        
        /// <summary>
        /// An available update gets the update border and colour. Otherwise the tile gets the
        /// default border and either the max-level colour, when the max mark is shown, or the
        /// default colour.
        /// </summary>
        private void UpdateBackground()
        {
            this.updateCounter = this.updateRate;
            var hasUpdate = this.HasUpdate();
            
            this.border.sprite = hasUpdate ? this.updateBorder : this.defaultBorder;
            if (hasUpdate)
            {
                this.background.color = this.updateColor;
            }
            else
            {
                this.background.color = this.maxLevelMark.activeSelf ? this.maxLevelColor : this.defaultColor;
            }
        }

        /// <summary>
        /// Nothing bound or already fully upgraded means no update. Otherwise the checks run in
        /// order: an affordable unlock, any crafted detail, then a craftable detail.
        /// </summary>
        private bool HasUpdate()
        {
            if (this.detail == null || this.bathyscaphe == null)
                return false;

            if (this.bathyscaphe.IsDetailFullyUpgraded(this.detailType))
                return false;

            if (this.HasUpdateForUnlock())
                return true;

            if (this.HasUpdateForCrafted())
                return true;

            if (this.HasUpdateForNotCrafted())
                return true;
            
            return false;
        }

        private bool HasUpdateForUnlock()
        {
            var targetDetail = this.bathyscaphe.GetDetailToUnlockWithType(this.detailType);
            var cost = this.bathyscaphe.GetUnlockSoftPriceForDetail(targetDetail);
            // True only when a detail to unlock exists and its soft-currency price can be spent.
            return targetDetail != null && this.shopingManager.CanSpendSoftCurrency(cost);
        }

        /// <summary>
        /// Any crafted detail of this type counts as an available update, whatever it costs.
        /// </summary>
        private bool HasUpdateForCrafted()
        {
            var crafted = this.bathyscaphe.CraftedDetails;
            foreach (var d in crafted)
            {
                if (d.Type != this.detailType)
                    continue;

                return true;
            }

            return false;
        }

        /// <summary>
        /// True if at least one not-crafted detail of this type can be crafted from current
        /// resources.
        /// </summary>
        private bool HasUpdateForNotCrafted()
        {
            var notCrafted = this.bathyscaphe.NotCraftedDetails;
            foreach (var d in notCrafted)
            {
                if (d.Type != this.detailType)
                    continue;

                if (this.bathyscaphe.CanCraftDetailByResources(d))
                    return true;
            }

            return false;
        }
    }
}
