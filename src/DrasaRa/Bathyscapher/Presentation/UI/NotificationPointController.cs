/*
 * Shows a notification dot, plus optional expanding glows, based on how many observed
 * NotificationPointsMediator conditions are true. Serialized flags choose which conditions each
 * instance counts. OnChange recounts on every mediator change and once in Start. The point appears
 * at numberOfActivePointsForPoint and blinks if animatePoint is set, and the glows run at
 * numberOfActivePointsForGlows. Both animations loop through delayed calls on gameObject that
 * reschedule themselves until their flag is cleared.
 */
using System.Collections.Generic;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI
{
    public class NotificationPointController: MonoBehaviour
    {
        [SerializeField] private Image point;
        [SerializeField] private List<Image> glows;
        [SerializeField] private float startAlphaGlow = 1;
        [SerializeField] private bool observeLuckyWheel;
        [SerializeField] private bool observeArtifacts;
        [SerializeField] private bool observeDetails;
        [SerializeField] private bool observeBathyscaphes;
        [SerializeField] private bool observeClans;
        [SerializeField] private bool observeMap;
        [SerializeField] private bool observeAdsArtifactCanBeReady;
        [SerializeField] private bool animatePoint;
        /// <summary>
        /// With the defaults, one true condition shows the point and four start the glows.
        /// </summary>
        [SerializeField] private int numberOfActivePointsForPoint = 1;
        [SerializeField] private int numberOfActivePointsForGlows = 4;
        private int currentIndexGlow = 0;
        private bool animatedGlows;
        private bool animatedPoint;
        private NotificationPointsMediator mediator;
        /// <summary>
        /// Disposed in OnDestroy, which ends the mediator subscription.
        /// </summary>
        private CompositeDisposable subscription = new CompositeDisposable();

        [Inject]
        private void Inject(NotificationPointsMediator notificationPointsMediator)
        {
            this.mediator = notificationPointsMediator;
        }
        
        private void Awake()
        {
            this.mediator.OnChange.Subscribe(OnChange).AddTo(subscription);
        }

        private void Start()
        {
            OnChange();
        }

        private void OnDestroy()
        {
            RxUtils.SafeUnsubscribe(ref subscription);
            animatedGlows = false;
            animatedPoint = false;
            AnimationCancel();
        }

        private void OnChange(Null @null = null)
        {
            int countPoints = 0;
            // Each condition that is both observed and true adds 1. For example, observing details
            // and map with only the map true gives 1: enough for the point under the defaults, but
            // not for the glows.
            countPoints += observeDetails && mediator.AvailableDetail ? 1 : 0;
            countPoints += observeLuckyWheel && mediator.LuckyWheelReady ? 1 : 0;
            countPoints += observeBathyscaphes && mediator.AvailableBathyscaphe ? 1 : 0;
            countPoints += observeArtifacts && mediator.ArtifactsReady ? 1 : 0;
            countPoints += observeClans && mediator.ClansNotification ? 1 : 0;
            countPoints += observeMap && mediator.MapNotification ? 1 : 0;
            countPoints += observeAdsArtifactCanBeReady && mediator.AdsArtifactCanBeReady ? 1: 0;
            this.point.enabled = countPoints >= this.numberOfActivePointsForPoint;
            if (this.animatePoint && countPoints >= this.numberOfActivePointsForPoint)
            {
                StartPointAnimation();
            }
            else
            {
                StopPointAnimation();
            }
            // An empty glows list skips the glow logic entirely.
            if (this.glows.Count > 0)
            {
                if (countPoints >= this.numberOfActivePointsForGlows)
                {
                    StartGlowsAnimation();
                }
                else
                {
                    StopGlowsAnimation();
                }
            }
        }

        private void StartPointAnimation()
        {
            // Guards against repeated OnChange calls starting a second blink loop.
            if (this.animatedPoint)
            {
                return;
            }
            this.animatedPoint = true;
            PointLoopAnimation();
        }

        private void StopPointAnimation()
        {
            if (!this.animatedPoint)
            {
                return;
            }
            // Clearing the flag makes the next PointLoopAnimation return without rescheduling, so
            // the blink in progress finishes first.
            this.animatedPoint = false;
        }

        private void StartGlowsAnimation()
        {
            if (this.animatedGlows)
            {
                return;
            }

            this.animatedGlows = true;
            this.currentIndexGlow = 0;
            for (int i = 0; i < this.glows.Count; i++)
            {
                this.glows[i].gameObject.SetActive(true);
                // Each glow starts at zero scale and at alpha startAlphaGlow.
                this.glows[i].transform.localScale = new Vector3(0, 0, 1);
                Color tempColor = this.glows[i].color;
                tempColor.a = startAlphaGlow;
                this.glows[i].color = tempColor;
            }
            GlowsLoopAnimation();
        }

        private void StopGlowsAnimation()
        {
            if (!this.animatedGlows)
            {
                return;
            }
            this.animatedGlows = false;
            // AnimationCancel also stops the point's tweens and the delayed calls on this object.
            // The point is therefore set back to full alpha and its loop restarted if it should
            // still blink.
            AnimationCancel();
            if (this.animatedPoint)
            {
                Color pointColor = this.point.color;
                pointColor.a = 1;
                this.point.color = pointColor;
                PointLoopAnimation();
            }
        }

        private void AnimationCancel()
        {
            // Both loops schedule their delayed calls on gameObject, so cancelling it ends both
            // loops.
            LeanTween.cancel(gameObject);
            LeanTween.cancel(this.point.gameObject);
            for (int i = 0; i < this.glows.Count; i++)
            {
                this.glows[i].gameObject.SetActive(false);
                LeanTween.cancel(this.glows[i].gameObject);
            }
        }

        private void GlowsLoopAnimation()
        {
            if (!this.animatedGlows)
            {
                return;
            }
            // Copied to a local so the completion callback resets the glow it animated, not the
            // index after the increment.
            int glowIndex = this.currentIndexGlow;
            // Each glow fades to 0 while growing to full scale over 4 s, then snaps back. A new
            // glow starts every 1.4 s, cycling with the modulo below, so up to three are in flight
            // at once.
            LeanTween.alphaGraphic(this.glows[glowIndex], 0, 4);
            LeanTween.scale(this.glows[glowIndex].gameObject, new Vector3(1, 1, 1), 4).setOnComplete(
                () =>
                {
                    this.glows[glowIndex].transform.localScale = new Vector3(0, 0, 1);
                    Color tempColor = this.glows[glowIndex].color;
                    tempColor.a = startAlphaGlow;
                    this.glows[glowIndex].color = tempColor;
                });

            this.currentIndexGlow++;
            this.currentIndexGlow %= this.glows.Count;
            LeanTween.delayedCall(gameObject, 1.4f, GlowsLoopAnimation);
        }

        private void PointLoopAnimation()
        {
            if (!this.animatedPoint)
            {
                return;
            }
            
            LTSeq cs = LeanTween.sequence(true);
            // Fades out and back in over 1 s. Repeating every 1.4 s leaves the point fully visible
            // for 0.4 s of each cycle.
            cs.append(LeanTween.alphaGraphic(this.point, 0, 0.5f));
            cs.append(LeanTween.alphaGraphic(this.point, 1, 0.5f));
            LeanTween.delayedCall(gameObject, 1.4f, PointLoopAnimation);
        }
    }
}
