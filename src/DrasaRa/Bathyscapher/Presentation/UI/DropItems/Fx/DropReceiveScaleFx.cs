/*
 * Pulses this object's scale each time the serialized receiver reports a delivered item: up to
 * animScale in half of animTime, then back to the scale captured at Start. A new delivery resets
 * the running pulse before starting another, so rapid deliveries restart from the current scale
 * and still end at the start scale.
 */
using System;
using TorroLor;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.DropItems.Fx {
    public class DropReceiveScaleFx : MonoBehaviour {
        [SerializeField]
        private DropItemReceiver receiver = null;
        
        [SerializeField]
        private Vector3 animScale = new Vector3(1.1f, 1.1f, 1);

        [SerializeField]
        private float animTime = 0.2f;

        private Vector3 startScale;
        private IDisposable subscription;

        private LTSeq currentSequence = null;

        private void Start () {
            if (receiver == null) {
                // Removes only this component, not its GameObject.
                Destroy(this);
                return;
            }

            startScale = transform.localScale;

            subscription = receiver.OnItemDelievered.Subscribe(OnItemDeliever);
        }

        private void OnDestroy () {
            RxUtils.SafeUnsubscribe(ref subscription);
            
            if (currentSequence != null) {
                currentSequence.reset();
            }

            currentSequence = null;
        }

        private void OnItemDeliever (Null _) {
            if (currentSequence != null) {
                currentSequence.reset();
            }
            
            currentSequence = LeanTween.sequence(true);
            currentSequence.append(LeanTween.scale(gameObject, animScale, animTime * 0.5f));
            currentSequence.append(LeanTween.scale(gameObject, startScale, animTime * 0.5f));
            // Clearing the reference after completion keeps the next delivery and OnDestroy from
            // resetting a finished sequence.
            currentSequence.append(AnimationFinished);
        }

        private void AnimationFinished () {
            currentSequence = null;
        }
    }
}
