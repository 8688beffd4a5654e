/*
 * Turns box-appear events from the box processor into pooled BoxBehaviour objects under root, and
 * passes box openings back to that processor. It subscribes in Start, after injection has supplied
 * the processor, and disposes the subscription in OnDestroy. Boxes call ReturnItem to go back to
 * the pool, and call OnBoxOpened with their reward.
 */
using TorroLor.Resolutor;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Boxes;
using System;
using System.Collections.Generic;
using UniRx;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration
{
    public class BoxDispencer : UnityEngine.MonoBehaviour
    {
        [UnityEngine.SerializeField]
        private UnityEngine.Transform root;

        [UnityEngine.SerializeField]
        private float zPosition;

        [UnityEngine.SerializeField]
        private RepellerController repellerController;

        private BoxProcessor boxProcessor;
        private BoxBehaviourPool pool;
        private IDisposable subscription;

        private List<BoxBehaviour> boxes = new List<BoxBehaviour>();

        public RepellerController RepellerController => repellerController;

        [Inject]
        private void Inject(IGamingManager gaming, BoxBehaviourPool pool)
        {
            // The processor comes from the gaming state at injection time. Start relies on it
            // being set.
            boxProcessor = gaming.State.OceanRewardProcessor.BoxProcessor;
            this.pool = pool;
        }

        private void Start()
        {
            subscription = boxProcessor.OnBoxAppear.Subscribe(BoxAppeared);
        }

        private void OnDestroy()
        {
            RxUtils.SafeUnsubscribe(ref subscription);
        }

        public void ReturnItem(BoxBehaviour boxBehaviour)
        {
            if(boxBehaviour != null)
                pool.Despawn(boxBehaviour);
        }

        public void OnBoxOpened(OceanReward reward)
        {
            boxProcessor.OpenBox(reward);
        }

        private void BoxAppeared(Box box)
        {
            var boxBehaviour = pool.Spawn();
            boxBehaviour.dispencer = this;
            boxBehaviour.Box = box;
            // Scale is saved and restored around SetParent, which would otherwise adjust it to
            // keep the world size under root.
            var scale = boxBehaviour.transform.localScale;
            boxBehaviour.transform.SetParent(root);
            boxBehaviour.transform.localScale = scale;
            var position = boxBehaviour.transform.localPosition;
            // Only depth is fixed here. BoxBehaviour.Prepare sets x and y on its first LateUpdate.
            position.z = zPosition;
            boxBehaviour.transform.localPosition = position;
            boxes.Add(boxBehaviour);
        }
    }
}
