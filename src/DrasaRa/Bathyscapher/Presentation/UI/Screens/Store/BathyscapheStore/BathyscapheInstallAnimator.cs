/*
 * Plays the install sequence for a store item once the store panel reports it ready. The UI is
 * locked, the decor fades out, and the craft is recoloured, shaken and moved; after a fixed delay
 * the statistics view opens for it. StartInstall stores the item in a field that ShowInstall,
 * ShakingBathyscaphe and ShowStatistic all read, so those methods assume an install has started.
 * Two subjects announce the start of the sequence and the moment the statistics appear. OnDestroy
 * releases both subscriptions and cancels the tweens bound to this object.
 */
using System;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.BathyscapheStore
{
    public class BathyscapheInstallAnimator : MonoBehaviour
    {
        [SerializeField] public StoreScreen screen;
        [SerializeField] public BathyscapheStorePanel storePanel;
        [SerializeField] public ScrollRect scroll;
        [SerializeField] public Image decor;

        [SerializeField] public GameObject particleSystems;

        [SerializeField] public Transform bathyscapheShowPos;
        [SerializeField] public Transform bathyscapheStatPos;

        [Header("Additional")] public float appearTime = 0.2f;
        public float bathPauseTime = 0.1f;
        public float bathAppearTime = 0.3f;
        public float bathMoveTime = 1.5f;
        public float infoMoveTime = 0.2f;
        public float showTime = 3.5f;
        public float openStatTime = 0.2f;

        /// <summary>
        /// Multiplies every shake duration. With 25, the 0.16 rise lasts 4 s and the 0.1 settle
        /// lasts 2.5 s.
        /// </summary>
        public float factor = 25;

        private BathyscapheModule module;
        private BathyscapheStoreItem item;
        private IDisposable subscription;
        private IDisposable statSubscription;

        private readonly Subject<Null> onStartShowInstall = new Subject<Null>();
        public IObservable<Null> OnStartShowInstall => onStartShowInstall;

        private readonly Subject<Null> onShowStatistic = new Subject<Null>();
        public IObservable<Null> OnShowStatistic => onShowStatistic;

        [Inject]
        private void Inject(IGamingManager gaming)
        {
            module = gaming.State.BathyscapheModule;
        }

        private void Start()
        {
            subscription = storePanel.OnBathyscapheReadyToInstall.Subscribe(StartInstall);
        }
        private void OnDestroy()
        {
            RxUtils.SafeUnsubscribe(ref subscription);
            RxUtils.SafeUnsubscribe(ref statSubscription);
            LeanTween.cancel(gameObject);
        }

        private void StartInstall(BathyscapheStoreItem item)
        {
            this.item = item;
            ShowInstall();
        }

        private void ShowInstall()
        {
            onStartShowInstall.OnNext(null);
            
            // Stops the item's own movement and the scroll view, so the list does not shift the
            // craft while the sequence plays.
            item.autoMove = false;
            scroll.enabled = false;
            particleSystems.SetActive(true);

            LeanTween.alphaGraphic(decor, 0, appearTime);

            // Both colours are captured once before the tween. Each update then lerps between
            // fixed endpoints rather than from a colour already changed by the previous frame.
            var startColor = item.BathyscapheController.Colorizer.Color;
            var endColor = item.BathyscapheController.OpenedColor;
            
            ShakingBathyscaphe();
            // Runs v from 0 to 1 over bathAppearTime, starting after bathPauseTime. At v = 0.5 the
            // craft shows the halfway colour.
            LeanTween.value(gameObject, 0,1, bathAppearTime)
                .setDelay(bathPauseTime)
                .setOnUpdate(v =>
                {
                    Colorize(item.BathyscapheController.Colorizer,startColor,endColor,v);
                });

            var pos = item.InformationTransform.anchoredPosition;
            // Only y changes, keeping x: the info panel moves down by twice its own height. A
            // height of 100 gives a target y of -200.
            pos.y = -2 * item.InformationTransform.rect.height;
            LeanTween.moveAnchored(item.InformationTransform, pos, infoMoveTime);
            LeanTween.move(item.BathyscapheController.gameObject, bathyscapheShowPos.position, bathMoveTime).setEaseInOutQuad();

            // The statistics open after showTime no matter how long the other tweens take. Because
            // the call is tied to this object, the cancel in OnDestroy also stops it.
            LeanTween.delayedCall(gameObject, showTime, ShowStatistic);
        }

        private void ShakingBathyscaphe()
        {
            var rect = item.BathyscapheController.Root;
            var seq1 = LeanTween.sequence(true);
            float defaultY = rect.anchoredPosition.y;
            // Snaps the root 60 units below its resting y. The first sequence then eases it to 55
            // above and back to rest, one tween after another.
            rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, defaultY - 60);
            seq1.append(LeanTween.moveAnchoredY(rect, defaultY + 55, 0.16f * factor).setEaseInOutSine());
            seq1.append(LeanTween.moveAnchoredY(rect, defaultY, 0.1f * factor).setEaseInOutSine());

            var seq2 = LeanTween.sequence(true);
            seq2.append(LeanTween.rotateZ(rect.gameObject, -11, 0.09f * factor));
            // A plain float appended to a sequence adds a pause between the tilts.
            seq2.append(0.05f * factor);
            seq2.append(LeanTween.rotateZ(rect.gameObject, 11, 0.04f * factor));
            seq2.append(LeanTween.rotateZ(rect.gameObject, 0, 0.04f * factor));
            seq2.append(LeanTween.rotateZ(rect.gameObject, -4.5f, 0.04f * factor));
            seq2.append(LeanTween.rotateZ(rect.gameObject, 0, 0.04f * factor));
            // The final step forces the world rotation to exactly zero once the tilts -11, 11, 0,
            // -4.5 and 0 have played.
            seq2.append(() => rect.rotation = Quaternion.Euler(0,0,0));
        }

        private void UpdateYPos(float value)
        {
            // Sets only y on the controller's RectTransform and keeps its current x.
            var rect = item.BathyscapheController.RectTransform;
            rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, value);
        }

        private void ShowStatistic()
        {
            onShowStatistic.OnNext(null);
            particleSystems.SetActive(false);
            var statistic = screen.Statistic;
            // Passes no further arguments, unlike the screen's own SetInfo call. The statistic
            // view uses whatever defaults its controller defines.
            statistic.SetInfo(new BathyscapheInfo(item.Bathyscaphe, module));
            // Close releases this subscription before closing the store screen.
            statSubscription = statistic.OnCloseRequested.Subscribe(Close);
            statistic.Show();
            LeanTween.move(item.BathyscapheController.gameObject, bathyscapheStatPos.position, openStatTime)
                .setEaseInOutQuart();
        }

        private void Close(Null @null)
        {
            RxUtils.SafeUnsubscribe(ref statSubscription);
            screen.CloseScreen();
        }

        private void Colorize(BathyscapheColorizer colorizer, Color startColor, Color endColor, float time)
        {
            // Color.Lerp clamps time to the range 0 to 1, so values outside it give the start or
            // end colour.
            var color = Color.Lerp(startColor, endColor, time);
            colorizer.Color = color;
        }
    }
}
