/*
 * Runs the detail installation sequence on the store screen. When the details list reports the
 * Showing state, the store list fades out and the installed-detail item moves to a set height. The
 * bathyscaphe preview then takes the new detail, with Docking playing sounds, particles and a
 * shake. The statistic panel opens to compare the new stats with the previous snapshot. Closing
 * the panel restores the layout and hands control back to the list. Module install events keep the
 * BathyscapheInfo snapshot current, so each comparison has a baseline.
 */
using TorroLor;
using DrasaRa.Bathyscapher.Audio;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes;
using DrasaRa.Bathyscapher.Presentation.UI.GameScene.Statistic;
using DrasaRa.Bathyscapher.ViewModel.UI.Screens.Store;
using System;
using UniRx;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.DetailsStore
{
    public class DetailInstallAnimator : MonoBehaviour
    {
        public StoreScreen screen;
        public DetailsListController listController;
        public InstalledDetailListItem installedItem;
        public BathyscapheController bathyscapheController;
        public ParticleSystem particles;
        public RectTransform installPosition;
        public RectTransform statPosition;
        [Header("Animation parameters")]
        public float openTime = .2f;
        public float installDelay = .3f;
        public float closeTime = .3f;
        /// <summary>
        /// Anchored y that the installed item moves to before the new detail is shown.
        /// </summary>
        public float installedItemY;

        private ScrollHeaderClipper installedClipper;
        private BathyscapheModule module;
        /// <summary>
        /// Baseline snapshot for the statistic comparison. It is seeded from the current
        /// bathyscaphe at injection and replaced on each install event and after each comparison.
        /// </summary>
        private BathyscapheInfo currentInfo;
        private SoundManager soundManager;
        CompositeDisposable subscription = new CompositeDisposable();

        /// <summary>
        /// The item's y before it moved, recorded in AnimateInstalledItem and restored by Close.
        /// </summary>
        private float installedDetailOriginY;
        private Subject<Null> onStartShowAnimation = new Subject<Null>();
        private Subject<Null> onDetailInstallShowed = new Subject<Null>();

        public IObservable<Null> OnStartShowAnimation { get { return onStartShowAnimation; } }
        public IObservable<Null> OnDetailInstallShowed { get { return onDetailInstallShowed; } }

        /// <summary>
        /// Kept apart from the composite so that Close can drop it as soon as the panel closes,
        /// which makes Close run once per opening.
        /// </summary>
        IDisposable statSubscription;
        
        [Inject]
        private void Inject(IGamingManager gaming, SoundManager soundManager)
        {
            module = gaming.State.BathyscapheModule;
            currentInfo = new BathyscapheInfo(module.Bathyscaphe, module);
            this.soundManager = soundManager;
        }

        private void Awake()
        {
            installedClipper = installedItem.GetComponent<ScrollHeaderClipper>();
            bathyscapheController.Init();
        }

        private void Start()
        {
            // Only the Showing state starts the sequence; other install states are ignored here.
            listController.OnInstallStateChanged.Where(state => state == ItemInstallState.Showing)
                .Subscribe(StartShowAnimation).AddTo(subscription);
            module.OnBathyscapheInstalled.Select(bathyscaphe => new BathyscapheInfo(bathyscaphe, module))
                .Subscribe(info => 
                {
                    currentInfo = info;
                }).AddTo(subscription);
        }

        private void OnDestroy()
        {
            LeanTween.cancel(gameObject);
            RxUtils.SafeUnsubscribe(ref subscription);
            RxUtils.SafeUnsubscribe(ref statSubscription);
            if (bathyscapheController != null)
            {
                bathyscapheController.Dispose();
            }
        }

        private void Close(Null _)
        {
            soundManager.Play(TypesOfSound.OpeningDetailsStore);
            var installedDetPos = Vector2.zero;
            RxUtils.SafeUnsubscribe(ref statSubscription);
            var stat = screen.Statistic;
            stat.Hide();
            var storeContent = listController.Scroll.content;
            var storeGroup = storeContent.GetComponent<CanvasGroup>();
            // The content was deactivated when the show fade ended, so it is reactivated before it
            // fades back in.
            storeContent.gameObject.SetActive(true);
            if (storeGroup != null)
            {
                LeanTween.alphaCanvas(storeGroup, 1, closeTime);
            }
            installedItem.NeedShowFullUpgrade = true;
            var tempPos = installedItem.RectTransform.anchoredPosition;
            tempPos.y = installedDetailOriginY;
            // Notifies the list as the item starts moving back; DetailInstalled follows only after
            // the move completes.
            listController.DetailInstallClosing();
            var tween = LeanTween.moveAnchored(installedItem.RectTransform, tempPos, closeTime).setEaseOutQuad();
            tween.setOnComplete(() =>
            {
                // Re-enabled only once the item is back at its original y, so clipping and
                // scrolling resume on the restored layout.
                installedClipper.enabled = true;
                listController.Scroll.enabled = true;
                listController.DetailInstalled();
                bathyscapheController.gameObject.SetActive(false);
            });
        }

        private void StartShowAnimation(ItemInstallState installState)
        {
            onStartShowAnimation.OnNext(null);
            soundManager.Play(TypesOfSound.BathyscapheConstruction);
            // The detail now installed for the list's detail type is what both the preview and the
            // item animation show.
            var detail = module.Bathyscaphe.GetInstalledDetail(listController.DetailType);
            listController.Scroll.enabled = false;
            bathyscapheController.gameObject.SetActive(true);
            bathyscapheController.UpdatePresentersOffset();
            bathyscapheController.RectTransform.anchoredPosition = installPosition.anchoredPosition;
            bathyscapheController.UpdateDetail(detail);
            AnimateInstalledItem(detail);
            var storeContent = listController.Scroll.content;
            var storeGroup = storeContent.GetComponent<CanvasGroup>();
            // Without a CanvasGroup there is nothing to fade, so the content is hidden at once.
            if (storeGroup == null)
            {
                storeContent.gameObject.SetActive(false);
                return;
            }
            var tween = LeanTween.alphaCanvas(storeGroup, 0, openTime);
            tween.setOnComplete(() =>
            {
                storeContent.gameObject.SetActive(false);
            });
        }

        private void AnimateInstalledItem(Detail newDetail)
        {
            if (installedClipper != null)
            {
                // Clipping stays off while the item is away from its usual place; Close turns it
                // back on.
                installedClipper.enabled = false;
            }
            var detail = installedItem.Detail;
            installedItem.NeedShowFullUpgrade = false;
            var endPos = installedItem.RectTransform.anchoredPosition;
            installedDetailOriginY = endPos.y;
            endPos.y = installedItemY;
            // Moves the item over openTime, holds for installDelay, then lets the item swap in the
            // new detail, passing DetailInstallShowed and Docking as callbacks.
            var sequence = LeanTween.sequence();
            var moveUpTween = LeanTween.moveAnchored(installedItem.RectTransform, endPos, openTime).setEaseOutQuad();
            sequence.append(moveUpTween);
            sequence.append(installDelay);
            sequence.append(() =>
            {
                installedItem.SetDetailAnimated(newDetail, DetailInstallShowed, Docking);
            });
        }

        private void Docking()
        {
            for (var i = 0; i < 3; i++)
            {
                soundManager.Play(TypesOfSound.InstallingDetail);
            }
            LeanTween.delayedCall(gameObject, 0.1f, () =>
            {
                particles.Play(true);
            });
            // Shake: tilt to 2 degrees in 0.05 seconds, swing to -2 in 0.1 seconds, then settle at
            // 0 in 0.05 seconds, 0.2 seconds in all.
            var shakeSequence = LeanTween.sequence();
            shakeSequence.append(LeanTween.rotateZ(bathyscapheController.gameObject, 2f, 0.05f).setEaseOutCubic());
            shakeSequence.append(LeanTween.rotateZ(bathyscapheController.gameObject, -2f, 0.1f).setEaseInOutCubic());
            shakeSequence.append(LeanTween.rotateZ(bathyscapheController.gameObject, 0f, 0.05f).setEaseOutCubic());
        }

        private void DetailInstallShowed()
        {
            var tempPos = installedItem.RectTransform.anchoredPosition;
            // Moves the item by its own height beyond installedItemY; with installedItemY 100 and
            // a height of 80, it goes to 180.
            tempPos.y = installedItemY + installedItem.RectTransform.rect.height;

            LeanTween.moveAnchored(installedItem.RectTransform, tempPos, openTime).setEaseOutQuad();
            LeanTween.moveAnchored(bathyscapheController.RectTransform, statPosition.anchoredPosition, openTime).setEaseInOutQuart();
            var installedDetPos = Vector2.zero;
            var installPos = Vector2.zero;
            var stat = screen.Statistic;
            statSubscription = stat.OnCloseRequested.Subscribe(Close);
            var newInfo = new BathyscapheInfo(module.Bathyscaphe, module);
            // The panel gets the new snapshot and the old baseline; the new snapshot then becomes
            // the baseline for the next install.
            stat.SetInfo(newInfo, currentInfo, true, false);
            currentInfo = newInfo;
            stat.Show();
            onDetailInstallShowed.OnNext(null);
        }
    }
}
