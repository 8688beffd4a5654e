/*
 * Shows one short message at a time on a panel that stutters in from the right, stays on screen,
 * and slides out to the left. ShowMessage copies the click action and quantity from a prototype
 * onto the preconfigured message of the same type. It then builds a container for that message
 * from a prefab under root and starts the slide-in if the panel is inactive. The showing and
 * hiding flags guard the animation phases, so CancelMessage takes effect only while the message
 * sits fully on screen. OnOpen fires when Show begins, and OnClose fires when the panel has hidden
 * or a message cannot be shown.
 */
using System;
using System.Collections.Generic;
using TorroLor;
using DrasaRa.Bathyscapher.Audio;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Messaging;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Notification
{
    public class ShortMessageController : MonoBehaviour
    {
        [SerializeField] private Button closeButton;
        /// <summary>
        /// Templates are matched by type, and the first match is reused and mutated on each show
        /// rather than copied.
        /// </summary>
        [SerializeField] private List<ShortMessage> readyMessages = new List<ShortMessage>();
        [SerializeField] private BaseShortMessageContainer baseShortMessageContainerPrefab;
        [SerializeField] private AdsArtifactShortMessageContainer adsArtifactShortMessageContainerPreffab;
        [SerializeField] private Transform root;
        private RectTransform rectTransform;
        /// <summary>
        /// Looks up the RectTransform on first use and caches it.
        /// </summary>
        private RectTransform RectTransform => rectTransform ?? (rectTransform = GetComponent<RectTransform>());
        private DiContainer container;
        private AppController appController;
        private SoundManager soundManager;
        private IGamingManager gamingManager;
        private ShortMessage message;
        private IDisposable subscription;
        private GameObject currentContainer;
        private Subject<ShortMessage> onOpen = new Subject<ShortMessage>();
        public IObservable<ShortMessage> OnOpen => onOpen;
        private Subject<ShortMessage> onClose = new Subject<ShortMessage>();
        public IObservable<ShortMessage> OnClose => onClose;
        private bool showing;
        private bool hiding;

        [Inject]
        private void Inject(DiContainer container, AppController appController, SoundManager soundManager)
        {
            this.appController = appController;
            this.soundManager = soundManager;
            this.container = container;
        }

        private void Awake()
        {
            this.closeButton.OnClickAsObservable().Subscribe((Unit _) =>
            {
                CancelMessage();
            }).AddTo(this);
        }

        private void OnDestroy()
        {
            RxUtils.SafeUnsubscribe(ref subscription);
        }

        /// <summary>
        /// Ignored during the slide-in or slide-out, or while the teleport is shown. Otherwise it
        /// cancels this object's tweens, invokes the message's click action, and slides the panel
        /// out. Closing therefore runs the same action as the message itself.
        /// </summary>
        public void CancelMessage()
        {
            if (showing || hiding)
            {
                return;
            }
            if (appController.GameController.GamingManager.TeleportIsShow)
            {
                return;
            }
            LeanTween.cancel(this.gameObject);
            showing = false;
            message.onClick.SafeInvoke();
            Hide();
        }

        public void ShowMessage(ShortMessage messagePrototype)
        {
            // While quests are appearing, nothing is shown. Hided deactivates the panel, clears
            // whatever message was current, and raises OnClose with it.
            if (appController.GameController.TutorialManager.State.QuestsAppearOnProcess)
            {
                Hided();
                return;
            }
            ShortMessage message = null;
            for (int i = 0; i < this.readyMessages.Count; i++)
            {
                if (this.readyMessages[i].type != messagePrototype.type)
                {
                    continue;
                }
                message = this.readyMessages[i];
                message.onClick = messagePrototype.onClick;
                message.quantity = messagePrototype.quantity;
                break;
            }
            // If no template exists for this type, OnClose is raised with the prototype so the
            // listener can continue.
            if (message == null)
            {
                onClose.OnNext(messagePrototype);
                return;
            }

            this.message = message;

            BaseShortMessageContainer prefab;
            switch (message.type)
            {
                case ShortMessageType.AdsArtifact:
                    prefab = adsArtifactShortMessageContainerPreffab;
                    break;
                default:
                    prefab = baseShortMessageContainerPrefab;
                    break;
            }
            // Instantiated through the DI container so the container component receives its
            // injections, then placed at root's origin.
            BaseShortMessageContainer instance = container.InstantiatePrefabForComponent<BaseShortMessageContainer>
                (
                    prefab,
                    root
                );
            instance.SetData(message);
            instance.RectTransform.anchoredPosition = Vector2.zero;
            currentContainer = instance.gameObject;

            // If the panel is already active, Show is skipped and only the new container is added.
            if (gameObject.activeSelf == false)
            {
                Show();
            }
        }

        private void Show()
        {
            if (showing)
            {
                return;
            }
            onOpen.OnNext(message);
            // Starts offset to the right by one full panel width before becoming active.
            RectTransform.anchoredPosition = new Vector2(RectTransform.rect.width, RectTransform.anchoredPosition.y);
            gameObject.SetActive(true);
            LTSeq sequence = LeanTween.sequence(true);
            hiding = false;
            showing = true;
            // After the message's delay and the sound, the panel moves to 85%, 76% and 63% of its
            // width with 0.1 s pauses, then to 0 in 0.3 s. That is 1.2 s of motion in total.
            sequence.append(message.delay);
            sequence.append(() =>
            {
                if (soundManager == null)
                {
                    return;
                }
                soundManager.Play(TypesOfSound.Morzianka);
            });
            sequence.append(LeanTween.moveAnchoredX(RectTransform, RectTransform.rect.width*0.85f, 0.2f).setEaseOutQuad());
            sequence.append(0.1f);
            sequence.append(LeanTween.moveAnchoredX(RectTransform, RectTransform.rect.width*0.76f, 0.2f).setEaseOutQuad());
            sequence.append(0.1f);
            sequence.append(LeanTween.moveAnchoredX(RectTransform, RectTransform.rect.width*0.63f, 0.2f).setEaseOutQuad());
            sequence.append(0.1f);
            sequence.append(LeanTween.moveAnchoredX(RectTransform, 0, 0.3f).setEaseOutQuad());

            // Only after this step can CancelMessage act, because showing is now false.
            sequence.append(() =>
            {
                showing = false;
            });
            // The panel stays on screen for 4 seconds, then hides automatically.
            sequence.append(4);
            sequence.append(gameObject, Hide);
        }

        private void Hide()
        {
            if (hiding)
            {
                return;
            }
            hiding = true;
            // Slides left by one width over 0.4 s, and Hided runs on completion.
            LeanTween
                .moveAnchoredX(RectTransform, -RectTransform.rect.width, 0.4f)
                .setOnComplete(Hided)
                .setEaseOutQuad();
        }

        /// <summary>
        /// Clears the current message and destroys its container before raising OnClose, so a
        /// listener that shows the next message finds the controller free.
        /// </summary>
        private void Hided()
        {
            gameObject.SetActive(false);
            ShortMessage message = this.message;
            this.message = null;
            if (currentContainer != null)
            {
                GameObject.Destroy(currentContainer);
            }
            onClose.OnNext(message);
        }
    }
}
