/*
 * Handles touches on the bathyscaphe: it forwards press and release to the control handler, and a
 * long press opens the store. With `active` off, only the forwarding runs; injection,
 * subscriptions and the long-press logic are skipped. While any screen is open, the component
 * disables itself and resets its scale. A press shows the store button growing over timeLongTap,
 * and a release before the tween ends hides the button and cancels the tween. If the tween
 * completes, the store screen opens.
 */
using TorroLor.Clans;
using TorroLor.GameCore;
using TorroLor.GameCore.Features.Clans;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using UniRx;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes
{
    public class BathyscapheTouchController : MonoBehaviour
    {
        /// <summary>
        /// Scale used while pressed, slightly smaller in x and y. `time` is the duration of each
        /// scale tween.
        /// </summary>
        private Vector3 touchScale = new Vector3(0.95f, 0.95f, 1f);
        private Vector3 defaultScale = Vector3.one;
        private float time = 0.2f;

        [SerializeField] private bool active;
        
        /// <summary>
        /// Press duration needed to open the store, and the starting tilt of the store button,
        /// which springs back to 0.
        /// </summary>
        [SerializeField] private float timeLongTap = 2f;
        [SerializeField] private CanvasGroup storeButton;
        [SerializeField] private float startRotateLongTap = 10f;
        
        [SerializeField] private BathyscapheControlHandler bathyscapheControlHandler;
        
        
        private ScreenSystem screenSystem;
        private CompositeDisposable subscription = new CompositeDisposable();
        private TutorialManager tutorialManager;
        private ClanCore clanCore;

        [Inject]
        private void Inject(ScreenSystem screenSystem, TutorialManager tutorialManager)
        {
            if (!active)
            {
                return;
            }
            
            this.screenSystem = screenSystem;
            this.tutorialManager = tutorialManager;
        }

        private void Awake()
        {
            if (!active)
            {
                return;
            }
            
            clanCore = BBGC.Features.GetFeature<ClansFeature>().Core;
            // Each screen change re-evaluates whether touches are allowed, and the call below
            // applies the current state straight away.
            screenSystem.OnScreenOnTop.Subscribe(_ => CheckColliderEnable()).AddTo(subscription);
            screenSystem.OnAllScreenClosed.Subscribe(_ => CheckColliderEnable()).AddTo(subscription);
            CheckColliderEnable();
        }


        void Update()
        {
            if (!active)
            {
                return;
            }
            
            // Keeps the store button at the bathyscaphe's world position, with z set to 0.
            storeButton.transform.position = new Vector3(transform.position.x, transform.position.y, 0);
        }

        private void OnDestroy()
        {
            if (!active)
            {
                return;
            }
            
            LeanTween.cancel(gameObject);
            subscription.SafeUnsubscribe();
        }

        private void CheckColliderEnable()
        {
            // Disabling the component stops Update. The explicit `enabled` checks in the mouse
            // handlers keep them from acting while a screen is open.
            enabled = !screenSystem.IsHasAnyScreen;

            if (enabled)
            {
                return;
            }
            
            // Undoes any pressed scale left over when a screen opened during a press.
            Scale(defaultScale);
        }

        private void Scale(Vector3 scale)
        {
            // Cancels any running scale tween on this object, so press and release animations
            // don't overlap.
            LeanTween.cancel(gameObject);
            LeanTween.scale(gameObject, scale, time);
        }

        private void OnMouseDown()
        {
            // Forwarded before every check, so diving works even when the long press is blocked.
            bathyscapheControlHandler.OnMouseDown();
            
            if (!active)
            {
                return;
            }

            if (clanCore.IsClansShowed)
            {
                return;
            }
            
            // The long press to open the store is available only after the basic tutorial is
            // completed.
            if (enabled == false || tutorialManager.State.BasicTutorialCompleted == false)
            {
                return;
            }

            Scale(touchScale);
            
            // Resets the store button to invisible: zero size, tilted and transparent, so each
            // press starts the same animation.
            storeButton.transform.localScale = new Vector3(0, 0, 0);
            storeButton.transform.rotation = Quaternion.Euler(0, 0, startRotateLongTap);
            storeButton.alpha = 0;
            storeButton.gameObject.SetActive(true);
            
            // The completion callback of this scale tween is the long-press trigger. A release
            // before it finishes cancels it in OnMouseUp.
            LeanTween.scale(storeButton.gameObject, new Vector3(1, 1, 1), timeLongTap).setEaseSpring()
                .setOnComplete(()=> 
                {
                    OpenStoreScreen();
                });
            LeanTween.alphaCanvas(storeButton, 1, 0.1f);
            LeanTween.rotateZ(storeButton.gameObject, 0, timeLongTap).setEaseSpring();
            
        }

        private void OnMouseUp()
        {
            bathyscapheControlHandler.OnMouseUp();
            
            if (!active)
            {
                return;
            }

            if (clanCore.IsClansShowed)
            {
                return;
            }
            
            if (enabled == false)
            {
                return;
            }
            
            // Restores the normal scale and hides the store button. Cancelling the button's tweens
            // prevents the store from opening.
            Scale(defaultScale);

            storeButton.gameObject.SetActive(false);
            LeanTween.cancel(storeButton.gameObject);
        }

        private void OpenStoreScreen()
        {
            // Ends the dive, since the store opens while the finger may still be down.
            bathyscapheControlHandler.OnMouseUp();
            
            LeanTween.scale(storeButton.gameObject, new Vector3(5, 5, 5), 0.1f).setOnComplete(()=> {
                storeButton.gameObject.SetActive(false);
            });
            // Shows the store after a short delay on this object's timer.
            LeanTween.delayedCall(gameObject, 0.01f, () => screenSystem.ShowBathyscapheStore(DetailType.None, false));
        }
    }
}
