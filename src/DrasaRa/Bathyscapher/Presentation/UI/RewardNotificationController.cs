/*
 * Shows a pop-up card for each reward taken from ocean boxes and bubbles, one at a time, and
 * spawns drop items for resource and currency rewards. Both reward streams feed one queue, and the
 * head of the queue is always the card on screen. The first reward flies its icon from where it
 * was picked up into the card. Later queued rewards keep only the reward and its bubble flag, so
 * they just fade in and drop their items from a fixed point. A LeanTween sequence ends each card
 * in DisableReward, which dequeues the head and starts the next card.
 */
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using DrasaRa.Bathyscapher.Presentation.UI.DropItems;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using System.Collections.Generic;
using UniRx;
using TorroLor.GameCore.Graphic;
using TorroLor.Resolutor;

namespace DrasaRa.Bathyscapher.Presentation.UI
{
    public class RewardNotificationController : MonoBehaviour
    {
        [SerializeField]
        private RectTransform rectTransform;
        [SerializeField]
        private CanvasGroup canvas;
        [SerializeField]
        private Image icon;
        [SerializeField]
        private Image backgroundImage;
        [SerializeField]
        private Text nameText;
        [SerializeField]
        private Text descriptionText;
        [SerializeField]
        private Transform rewardDropPos;

        [SerializeField]
        private CanvasGroup backCanvas;
        [SerializeField]
        private GameObject background;

        private Model.Gaming.IGamingManager gaming;
        private DropItemSystem dropSystem;
        private Atlas atlas;
        /// <summary>
        /// True while a card is on screen; with it set, new rewards only wait in the queue.
        /// </summary>
        private bool showed;
        /// <summary>
        /// Icon rest position and width, captured in Awake before any fly-in changes them.
        /// </summary>
        private Vector2 startPosIcon;
        private float startSizeIcon;
        private LTSeq sequence;
        /// <summary>
        /// Set on destroy so a sequence callback that still fires does nothing.
        /// </summary>
        private bool disabled;

        /// <summary>
        /// What a queued reward keeps: the reward itself and whether it came from a bubble, which
        /// decides if the card background is shown.
        /// </summary>
        private struct RewardInQueue
        {
            public Reward reward;
            public bool isBubbleReward;

            public RewardInQueue(Reward reward, bool isBubbleReward)
            {
                this.reward = reward;
                this.isBubbleReward = isBubbleReward;
            }
        }

        private Queue<RewardInQueue> rewards = new Queue<RewardInQueue>();

        private UniRx.CompositeDisposable subsription = new UniRx.CompositeDisposable();

        [Inject]
        private void Inject(Model.Gaming.IGamingManager gaming, DropItemSystem dropSystem)
        {
            this.gaming = gaming;
            this.dropSystem = dropSystem;
        }

        private void Awake()
        {
            canvas.alpha = 0;
            gameObject.SetActive(false);
            atlas = UICache.Instance.TakeAtlas("game");

            // Box and bubble rewards differ only in the background flag, so both go to the same
            // queue.
            gaming.State.OceanRewardProcessor.BoxProcessor.OnRewardTaken.Subscribe(AddBoxReward).AddTo(subsription);
            gaming.State.OceanRewardProcessor.BubbleProcessor.OnRewardTaken.Subscribe(AddBubbleReward).AddTo(subsription);
            startPosIcon = icon.rectTransform.anchoredPosition;
            startSizeIcon = icon.rectTransform.sizeDelta.x;
        }

        private void OnDestroy()
        {
            if (sequence != null)
            {
                sequence.reset();
            }
            sequence = null;
            RxUtils.SafeUnsubscribe(ref subsription);
            disabled = true;
        }

        private void AddBubbleReward(OceanReward oceanReward)
        {
            RewardInQueue rewardInQueue = new RewardInQueue(oceanReward.reward, true);
            rewards.Enqueue(rewardInQueue);
            // A card is already showing, so this reward waits; DisableReward will show it later.
            if (rewards.Count > 1 && showed)
            {
                return;
            }
            // Bubble rewards show their card without the background image.
            backgroundImage.enabled = false;
            ShowFirstReward(oceanReward);
        }

        /// <summary>
        /// Takes the full OceanReward because the fly-in starts from its size, rotation and world
        /// icon position.
        /// </summary>
        private void ShowFirstReward(OceanReward reward)
        {
            showed = true;
            SetRewardParameters(reward.reward);
            canvas.alpha = 1;
            backCanvas.alpha = 0;
            gameObject.SetActive(true);
            icon.rectTransform.sizeDelta = reward.size;
            icon.rectTransform.rotation = Quaternion.Euler(0, 0, reward.rotationZ);
            icon.transform.position = reward.iconPos;
            // The card background starts at zero scale and pops to full size in the first sequence
            // step.
            background.transform.localScale = new Vector3(0, 0, 1);

            if (reward.reward.type == RewardType.Resource)
            {
                // Drops the matching item at the spot where the reward was picked up; other reward
                // types spawn no drop item.
                dropSystem.DropItem(new ResourceDropItemData((reward.reward as ResourceReward).resource.Id, reward.iconPos, null, -1f, 0, 0, 150f), null);
            }
            else if (reward.reward.type == RewardType.Soft)
            {
                dropSystem.DropItem(new SoftCurrencyDropItemData(reward.iconPos, null), null);
            }
            else if (reward.reward.type == RewardType.Hard)
            {
                dropSystem.DropItem(new HardCurrencyDropItemData(reward.iconPos, null), null);
            }
            sequence = LeanTween.sequence();
            // In 0.4 s the icon springs back to its rest position, rotation and square width,
            // while the back panel fades and scales in over 0.2 s.
            sequence.append(() =>
            {
                LeanTween.moveAnchored(icon.rectTransform, startPosIcon, 0.4f).setEaseSpring();
                LeanTween.rotateZ(icon.gameObject, 0, 0.4f).setEaseSpring();
                LeanTween.value(gameObject, ChangeScale, reward.size.x, startSizeIcon, 0.4f).setEaseSpring();
                LeanTween.alphaCanvas(backCanvas, 1, 0.2f);
                LeanTween.scale(background, new Vector3(1, 1, 1), 0.2f).setEaseOutBack();
            });
            // The card holds for 1.5 s, fades out in 0.15 s, then DisableReward advances the
            // queue.
            sequence.append(1.5f);
            sequence.append(LeanTween.alphaCanvas(canvas, 0, 0.15f));
            sequence.append(DisableReward);
        }

        private void ChangeScale(float scale)
        {
            // Keeps the icon square while its width is tweened.
            icon.rectTransform.sizeDelta = new Vector2(scale, scale);
        }

        private void AddBoxReward(OceanReward oceanReward)
        {
            RewardInQueue rewardInQueue = new RewardInQueue(oceanReward.reward, false);
            rewards.Enqueue(rewardInQueue);
            if (rewards.Count > 1 && showed)
            {
                return;
            }
            backgroundImage.enabled = true;
            ShowFirstReward(oceanReward);
        }

        /// <summary>
        /// Queued rewards skip the fly-in: the card fades in over 0.2 s, holds 1.5 s, fades out,
        /// then advances like the first card.
        /// </summary>
        private void ShowNextReward(RewardInQueue reward)
        {
            showed = true;
            SetRewardParameters(reward.reward);
            gameObject.SetActive(true);
            sequence = LeanTween.sequence();
            sequence.append(LeanTween.alphaCanvas(canvas, 1, 0.2f));
            sequence.append(1.5f);
            sequence.append(LeanTween.alphaCanvas(canvas, 0, 0.15f));
            sequence.append(DisableReward);

            if (reward.reward.type == RewardType.Resource)
            {
                // With no pick-up position saved, the drop items come from the fixed rewardDropPos
                // anchor.
                dropSystem.DropItem(new ResourceDropItemData((reward.reward as ResourceReward).resource.Id, rewardDropPos.position, null), null);
            }
            else if (reward.reward.type == RewardType.Soft)
            {
                dropSystem.DropItem(new SoftCurrencyDropItemData(rewardDropPos.position, null), null);
            }
            else if (reward.reward.type == RewardType.Hard)
            {
                dropSystem.DropItem(new HardCurrencyDropItemData(rewardDropPos.position, null), null);
            }
        }

        private void SetRewardParameters(Reward reward)
        {
            nameText.text = reward.Name.ToUpperInvariant();
            descriptionText.text =  reward.Description;

            // Resource and currency rewards hide the card icon, since their drop items stand for
            // them; other types use the big icon from the "game" atlas, or no sprite when the
            // atlas is missing.
            if (reward.type == RewardType.Resource || reward.type == RewardType.Soft || reward.type == RewardType.Hard)
            {
                icon.enabled = false;
            }
            else
            {
                icon.enabled = atlas != null;
                if (atlas != null)
                {
                    icon.sprite = atlas[reward.BigIconName];
                }
                else
                {
                    icon.sprite = null;
                }
            }
        }

        private void DisableReward()
        {
            if (disabled) return;

            // Removes the reward that was just shown, so the queue head is always the current
            // card.
            rewards.Dequeue();
            gameObject.SetActive(false);
            sequence = null;
            showed = false;
            // Back panel and background return to their defaults; NextReward then picks the
            // background from the bubble flag.
            backCanvas.alpha = 1;
            backgroundImage.enabled = true;
            if (rewards.Count == 0)
                return;
            else
                NextReward(rewards.Peek());
        }

        private void NextReward(RewardInQueue rewardInQueue)
        {
            backgroundImage.enabled = !rewardInQueue.isBubbleReward;
            ShowNextReward(rewardInQueue);
        }

    }

}
