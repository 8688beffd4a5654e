/*
 * Plays an attention effect on a hard-currency purchase button while the player can afford its
 * price and the button is usable: a glow pulse, a glare sweeping across, and crystals hopping one
 * after another, repeated every two to three seconds. Button clicks, state changes, amount changes
 * and every third tick of the global timer all lead into OnAmountChange, which either starts or
 * stops the effect. The animated and loop flags are the state that keeps StartAnimation,
 * LoopAnimation and StopAnimation from overlapping. Tween ids go into idsLeanTween so that
 * StopAnimation can cancel them together.
 */
using UnityEngine;
using DrasaRa.Bathyscapher.Model.Shoping;
using DrasaRa.Bathyscapher.Views.Buttons;
using System.Collections.Generic;
using UnityEngine.UI;
using UniRx;
using DrasaRa.Bathyscapher.Model;
using DrasaRa.Bathyscapher.Model.Core;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI
{
    public class HardCurrencyButtonAnimation : MonoBehaviour
    {
        #region Fields
        /// <summary>
        /// Hop height added to each crystal's recorded rest Y: a crystal resting at 10 rises to 45
        /// and comes back to 10.
        /// </summary>
        private const float crystalsYTopPos = 35f;
        /// <summary>
        /// Bounds of the random delay before the first loop once the effect is switched on.
        /// </summary>
        private const float minRandTime = 0.11f, maxRandTime = 2.11f;
        /// <summary>
        /// The glare sweeps from x = -60 to x = 60 at y = 1.
        /// </summary>
        private const float glareXPos = 60f;

        private IShopingManager shopingManager;
        private GlobalDiscreteTimer timer;
        private System.IDisposable timerSubscription;

        [SerializeField] CurrencyButton button;
        [SerializeField] private Image background;
        [SerializeField] private RectTransform glare;
        [SerializeField] private Image glow;
        [SerializeField] bool activate = true;
        [SerializeField] List<RectTransform> crystals;

        private CompositeDisposable subscription = new CompositeDisposable();
        /// <summary>
        /// True from StartAnimation until StopAnimation. StopAnimation does nothing while it is
        /// false, and the delayed callbacks check it before starting any tween.
        /// </summary>
        private bool animated;
        /// <summary>
        /// True only until the first OnAmountChange call has finished.
        /// </summary>
        private bool init = true;
        /// <summary>
        /// True while a loop iteration is running, from the first step of its sequence until the
        /// next iteration is scheduled. StartAnimation refuses to start while it is set.
        /// </summary>
        private bool loop;
        private float glowAlphaMin = 0.1f;
        /// <summary>
        /// Rest Y of each crystal, recorded in Start in the same order as crystals.
        /// </summary>
        private List<float> crystalsYPos = new List<float>();
        /// <summary>
        /// Unique ids of the tweens and delayed calls registered here, which AnimationCancel
        /// cancels together.
        /// </summary>
        private List<int> idsLeanTween = new List<int>();
        #endregion Fields

        #region Public Methods
        [Inject]
        private void Inject(GameController gameController, GlobalDiscreteTimer timer)
        {
            this.shopingManager = gameController.ShopingManager;
            this.timer = timer;
        }

        private void Awake()
        {
            if (!activate) return;

            // A click stops the effect at once; it only restarts when a later check finds the
            // button usable and affordable again.
            button.OnClickAsObservable().Subscribe((_) =>
            {
                StopAnimation();
            }).AddTo(this);

            button.OnStateChange.Subscribe((_) =>
            {
                CheckAmount();
            }).AddTo(this);

            // Held in subscription rather than tied to this object, so OnDestroy disposes it
            // explicitly.
            button.OnAmountChange.Subscribe(OnAmountChange).AddTo(subscription);

            // The Where index counts emissions, so emissions 0, 3, 6 and so on pass, giving one
            // re-check per three timer ticks. This subscription is disposed on disable as well as
            // on destroy.
            timerSubscription = timer.OnSecondPassed.Where((_, index) => index % 3 == 0)
                .Subscribe((_) =>
            {
                CheckAmount();
            });
        }

        private void Start()
        {
            // Rest positions must be captured before any hop has moved the crystals.
            for (int i = 0; i < crystals.Count; i++)
            {
                crystalsYPos.Add(crystals[i].anchoredPosition.y);
            }
            CheckAmount();
        }

        public void CheckAmount()
        {
            OnAmountChange(button.Amount);
        }

        private void OnDestroy()
        {
            subscription.SafeUnsubscribe();
            timerSubscription.SafeUnsubscribe();

            LeanTween.cancel(gameObject);
            StopAnimation();
        }

        private void OnDisable()
        {
            timerSubscription.SafeUnsubscribe();
            StopAnimation();
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Every affordability and button condition must hold for the effect to run; if any one
        /// fails, the effect stops.
        /// </summary>
        private void OnAmountChange (CurrencyAmount amount)
        {
            if (shopingManager.CanSpendHardCurrency(amount) && button.interactable && !button.IsGray && button.Pressable && button.ClickAnimation.Interactable)
            {
                StartAnimation();
            }
            else
            {
                // On the very first check the glare, glow and crystals may still be visible as
                // placed in the scene. StopAnimation only hides them when animated is true, so the
                // flag is forced here to make the first stop hide them.
                if (init) animated = true;
                StopAnimation();
            }
            init = false;
        }

        private void StartAnimation()
        {
            // Prevents a second delayed start, or a start on top of a loop iteration that is
            // already running.
            if (animated || loop) return;
            animated = true;

            // The glow starts faint at glowAlphaMin; each loop pulses it up to 0.2.
            var color = glow.color;
            color.a = this.glowAlphaMin;
            glow.color = color;
            glare.gameObject.SetActive(true);
            glow.gameObject.SetActive(true);
            for (int i = 0; i < crystals.Count; i++)
            {
                crystals[i].gameObject.SetActive(true);
            }
            idsLeanTween.Add(LeanTween.delayedCall(this.gameObject, Random.Range(minRandTime, maxRandTime), () => 
            {
                LoopAnimation();
            }).uniqueId);
        }

        /// <summary>
        /// Tracked tweens are cancelled first, so no pending callback can show the visuals again
        /// after they are hidden below.
        /// </summary>
        private void StopAnimation()
        {
            if (!animated) return;
            AnimationCancel();

            animated = false;
            loop = false;
            glare.gameObject.SetActive(false);
            glow.gameObject.SetActive(false);
            for (int i = 0; i < crystals.Count; i++)
            {
                crystals[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// One iteration: the glow brightens, and the glare sweeps for 0.6 s, fading out after 0.2
        /// s while the glow returns to its minimum. The three crystals hop at offsets of 0, 0.2 and
        /// 0.4 s, each taking 0.3 s up with ease-out and 0.3 s down with ease-in. The next
        /// iteration is scheduled 2 to 3 s later.
        /// </summary>
        private void LoopAnimation()
        {
            if (!animated) return;

            var sequence = LeanTween.sequence();
            sequence.append(() => { loop = true; });
            sequence.append(LeanTween.alphaGraphic(glow, 0.2f, 0.2f));
            sequence.append(() => 
            {
                if (!animated) return;
                glare.anchoredPosition = new Vector2(-glareXPos, 1f);
                glare.GetComponent<Image>().color = Color.white;
                idsLeanTween.Add(LeanTween.moveAnchored(glare, new Vector2(glareXPos, 1f), 0.6f).uniqueId);
                idsLeanTween.Add(LeanTween.delayedCall(gameObject, 0.2f, () => 
                {
                    if (!animated) return;
                    idsLeanTween.Add(LeanTween.alphaGraphic(glare.GetComponent<Image>(), 0f, 0.2f).uniqueId);
                    idsLeanTween.Add(LeanTween.alphaGraphic(glow, glowAlphaMin, 0.2f).uniqueId);
                }).uniqueId);
            });

            // Reseeds UnityEngine.Random, which all of its callers share, from the system tick
            // count before the random delay taken below.
            Random.InitState(System.Environment.TickCount);
            // Returning here also skips scheduling the next iteration at the end of this method.
            if (crystals[0] == null || crystalsYPos.Count == 0) return;
            idsLeanTween.Add(LeanTween.moveAnchored(crystals[0], new Vector2(crystals[0].anchoredPosition.x, crystalsYPos[0] + crystalsYTopPos)
                , 0.3f).setEaseOutQuad().setOnComplete(() => 
                {
                    if (!animated) return;
                    LeanTween.moveAnchored(crystals[0], new Vector2(crystals[0].anchoredPosition.x, crystalsYPos[0])
                        , 0.3f).setEaseInQuad();
                }).uniqueId);

            idsLeanTween.Add(LeanTween.delayedCall(gameObject, 0.2f, () => 
            {
                if (!animated) return;
                LeanTween.moveAnchored(crystals[1], new Vector2(crystals[1].anchoredPosition.x, crystalsYPos[1] + crystalsYTopPos)
                    , 0.3f).setEaseOutQuad().setOnComplete(() => 
                    {
                        LeanTween.moveAnchored(crystals[1], new Vector2(crystals[1].anchoredPosition.x, crystalsYPos[1])
                            , 0.3f).setEaseInQuad();
                    });
            }).uniqueId);

            idsLeanTween.Add(LeanTween.delayedCall(gameObject, 0.4f, () =>
            {
                if (!animated) return;
                LeanTween.moveAnchored(crystals[2], new Vector2(crystals[2].anchoredPosition.x, crystalsYPos[2] + crystalsYTopPos)
                    , 0.3f).setEaseOutQuad().setOnComplete(() => 
                    {
                        LeanTween.moveAnchored(crystals[2], new Vector2(crystals[2].anchoredPosition.x, crystalsYPos[2])
                            , 0.3f).setEaseInQuad();
                    });
            }).uniqueId);
            // Ends this iteration; the next one only runs if the effect is still active.
            idsLeanTween.Add(LeanTween.delayedCall(gameObject, Random.Range(2f, 3f), () =>
            {
                loop = false;
                if (animated) LoopAnimation();
            }).uniqueId);
        }

        /// <summary>
        /// Cancels each recorded tween by its id and then empties the list.
        /// </summary>
        private void AnimationCancel()
        {
            foreach (var id in idsLeanTween)
            {
                LeanTween.cancel(id);
            }
            idsLeanTween.Clear();
        }
        
        #endregion Private Methods
    }
}
