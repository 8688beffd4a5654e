/*
 * Plays an alert on the hold button while the resource storage is full. The message fades in and
 * wobbles in a loop, pulse circles start one after another, and the fill image flashes with each
 * circle. Storage full and free-space events toggle the alert, and Start also checks IsFull in
 * case the storage is already full. Each loop reschedules itself only while alertEnabled is true,
 * so clearing the flag ends the loops after their current step, and OnDestroy also cancels every
 * tween.
 */
using System.Collections.Generic;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.UI
{
    /// <summary>
    /// Класс управляет анимацией кнопки вызова трюма, при заполнении хранилища.
    /// </summary>
    public class StorageFillButtonController : MonoBehaviour {
        [SerializeField] private CanvasGroup message;

        [SerializeField] private float circlesSpeedAnimation = 1.0f;
        [SerializeField] private float circlesMinScale = 0.4f;
        [SerializeField] private float circlesMaxScale = 0.9f;
        [SerializeField] private float circlesFrequency = 1.0f;
        [SerializeField] private List<CanvasGroup> circles;

        [SerializeField] private Image fillImage;

        private ResourceStorage storage;
        private bool alertEnabled;
        /// <summary>
        /// Circle that the next pulse uses; it cycles through the list, for example 0, 1, 2, 0 with
        /// three circles.
        /// </summary>
        private int currentIndexCircle;

        private LTSeq messageSeq;
        private LTSeq fillImageSeq;

        [Inject]
        private void Inject(IGamingManager gaming) {
            storage = gaming.State.BathyscapheModule.ResourceStorage;
        }

        private void Start() {
            storage.OnFillUp.Subscribe( _ => {
                EnableAlerting();
            }).AddTo(this);

            storage.OnFreeSpace.Subscribe( _ => {
                DisableAlerting();
            }).AddTo(this);
            
            if(storage.IsFull) {
                EnableAlerting();
            }
        }

        private void OnDestroy() {
            alertEnabled = false;
            CancelAnimations();
        }

        /// <summary>
        /// Cancels tweens on every animated object and resets both sequences, so a restart does not
        /// stack new tweens on old ones.
        /// </summary>
        private void CancelAnimations() {
            LeanTween.cancel(gameObject);
            LeanTween.cancel(fillImage.gameObject);
            LeanTween.cancel(message.gameObject);

            foreach (var circle in circles) {
                LeanTween.cancel(circle.gameObject);
            }

            if (messageSeq != null) {
                messageSeq.reset();
                messageSeq = null;
            }

            if (fillImageSeq != null) {
                fillImageSeq.reset();
                fillImageSeq = null;
            }
        }

        private void EnableAlerting() {
            // Repeated full events are ignored while the alert runs, which keeps a second set of
            // loops from starting.
            if(alertEnabled) {
                return;
            }
            alertEnabled = true;

            CancelAnimations();

            LeanTween.alphaCanvas(message, 1.0f, 0.2f);

            StartMessageAnimation();
            StartCircleAnimation();
        }

        private void DisableAlerting() {
            // Only the message fades out here; the circle and message loops stop at their next
            // scheduled call, when they see the flag cleared.
            alertEnabled = false;

            LeanTween.alphaCanvas(message, 0.0f, 0.2f);
        }

        private void StartCircleAnimation() {
            // A null entry ends the pulse chain, because the next call is scheduled only further
            // down.
            if(circles[currentIndexCircle] == null) {
                return;
            }

            circles[currentIndexCircle].transform.localScale = new Vector3(circlesMinScale, circlesMinScale, 1.0f);
            circles[currentIndexCircle].alpha = 1.0f;

            StartFillImageAnimation();

            // Each circle grows from min to max scale and fades over three times
            // circlesSpeedAnimation, while a new one starts every circlesFrequency times that
            // value, so with the defaults about three circles are visible at once.
            LeanTween.alphaCanvas(circles[currentIndexCircle], 0.0f, circlesSpeedAnimation * 3.0f);
            LeanTween.scale(circles[currentIndexCircle].gameObject, new Vector3(circlesMaxScale, circlesMaxScale, 1.0f), 
                circlesSpeedAnimation * 3.0f);

            ++currentIndexCircle;
            currentIndexCircle %= circles.Count;

            if (alertEnabled) {
                LeanTween.delayedCall(gameObject, circlesFrequency * circlesSpeedAnimation, StartCircleAnimation);
            }
        }

        private void StartFillImageAnimation() {
            if (fillImageSeq != null) {
                fillImageSeq.reset();
            }

            fillImageSeq = LeanTween.sequence();

            fillImageSeq.append(LeanTween.alphaGraphic(fillImage, 1.0f, 0.2f));
            fillImageSeq.append(LeanTween.alphaGraphic(fillImage, 0.0f, 0.2f));
            fillImageSeq.append(() => {
                fillImageSeq = null;
            });
        }

        private void StartMessageAnimation() {
            if(messageSeq != null) {
                messageSeq.reset();
            }

            float scaleTime = 0.2f;
            float delayTime = 0.5f;
            float rotateAngle = 10.0f;

            messageSeq = LeanTween.sequence();

            messageSeq.append(LeanTween.rotateZ(message.gameObject, rotateAngle, scaleTime).setEaseInOutQuad());
            messageSeq.append(LeanTween.rotateZ(message.gameObject, -rotateAngle, scaleTime * 2.0f).setEaseInOutQuad());
            messageSeq.append(LeanTween.rotateZ(message.gameObject, 0.0f, scaleTime).setEaseInOutQuad());
            // One wobble takes 0.2 + 0.4 + 0.2 s of rotation plus the 0.5 s pause, 1.3 s in all,
            // before the next one starts.
            messageSeq.append(delayTime);
            messageSeq.append(() => {
                messageSeq = null;
                if (alertEnabled) {
                    StartMessageAnimation();
                }
            });
        }
    }
}
