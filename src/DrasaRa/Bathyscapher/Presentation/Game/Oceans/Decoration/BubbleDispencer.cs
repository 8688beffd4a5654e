/*
 * Turns bubble-appear events from the bubble processor into pooled BubbleBehaviour objects under
 * root, and passes each opened bubble's reward back to that processor. It subscribes in Start,
 * after injection has supplied the processor, and disposes the subscription in OnDestroy. Bubbles
 * return themselves through ReturnItem. The repeller controller is exposed for bubbles to use when
 * tapped.
 */
using TorroLor.Resolutor;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Bubbles;
using System;
using UniRx;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration
{
    public class BubbleDispencer : UnityEngine.MonoBehaviour
    {
        [UnityEngine.SerializeField]
        private UnityEngine.Transform root;

        [UnityEngine.SerializeField]
        private float zPosition;

        [UnityEngine.SerializeField]
        private RepellerController repellerController;

        private BubbleProcessor bubbleProcessor;
        private BubbleBehaviourPool pool;
        private IDisposable subscription;

        public RepellerController RepellerController => repellerController;

        [Inject]
        private void Inject(IGamingManager gaming, BubbleBehaviourPool pool)
        {
            // The processor comes from the gaming state at injection time. Start relies on it
            // being set.
            bubbleProcessor = gaming.State.OceanRewardProcessor.BubbleProcessor;
            this.pool = pool;
        }

        private void Start()
        {
            subscription = bubbleProcessor.OnBubbleAppear.Subscribe(BubbleAppeared);
        }

        private void OnDestroy()
        {
            RxUtils.SafeUnsubscribe(ref subscription);
        }

        public void ReturnItem(BubbleBehaviour bubbleBehaviour)
        {
            if(bubbleBehaviour != null)
                pool.Despawn(bubbleBehaviour);
        }

        public void OnBubbleOpened(OceanReward reward)
        {
            bubbleProcessor.OpenBubble(reward);
        }

        private void BubbleAppeared(EffectReward reward)
        {
            var bubble = pool.Spawn();
            bubble.dispencer = this;
            bubble.Reward = reward;
            // Scale is saved and restored around SetParent, which would otherwise adjust it to
            // keep the world size under root.
            var scale = bubble.transform.localScale;
            bubble.transform.SetParent(root);
            bubble.transform.localScale = scale;
            var position = bubble.transform.localPosition;
            // Only depth is fixed here. BubbleBehaviour.Prepare sets x and y on its first
            // LateUpdate.
            position.z = zPosition;
            bubble.transform.localPosition = position;
        }
    }
}
