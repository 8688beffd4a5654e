/*
 * Plays a repeating attention animation on a hide button and a layout group while the mediator
 * reports an available bathyscaphe. Check runs at Start and on each mediator change, and it starts
 * or stops the loop. The animated flag keeps a second start from stacking another sequence. Each
 * cycle bounces the button three times, waits, widens the layout spacing from 0 to 10 and back,
 * waits, and then calls LoopAnimation again. LoopAnimation ends the loop once the flag is cleared.
 */
using DrasaRa.Bathyscapher.Model.Gaming;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.Info
{
    public class AvailableBathyscapheAnimation : MonoBehaviour
    {
        [SerializeField] private RectTransform hideButton;
        [SerializeField] private VerticalLayoutGroup layoutGroup;

        private NotificationPointsMediator mediator;
        private bool animated;
        private CompositeDisposable subscription = new CompositeDisposable();

        [Inject]
        private void Inject(NotificationPointsMediator notificationPointsMediator)
        {
            mediator = notificationPointsMediator;
        }
        
        private void Awake()
        {
            mediator.OnChange.Subscribe(Check).AddTo(subscription);
        }

        private void Start()
        {
            Check();
        }

        private void OnDestroy()
        {
            RxUtils.SafeUnsubscribe(ref subscription);
            StopAnimation();
        }

        public void StopAnimation()
        {
            if (!animated)
                return;

            animated = false;
            AnimationCancel();
        }

        /// <summary>
        /// The argument is ignored; it lets Check serve directly as the mediator subscriber.
        /// </summary>
        public void Check(TorroLor.Null @null = null)
        {
            if (mediator.AvailableBathyscaphe)
                StartAnimation();
            else
                StopAnimation();
        }

        private void StartAnimation()
        {
            if (animated)
                return;

            animated = true;
            LoopAnimation();
        }

        private void LoopAnimation()
        {
            if (!animated)
                return;

            var seq = LeanTween.sequence(true);
            // Each pass moves the button to -17 and back to -7, 0.3 s each way.
            for (int i = 0; i < 3; i++)
            {
                seq.append(LeanTween.moveAnchoredY(hideButton, -17, 0.3f).setEaseOutQuad());
                seq.append(LeanTween.moveAnchoredY(hideButton, -7, 0.3f).setEaseOutQuad());
            }

            // A number appended to the sequence is a pause in seconds.
            seq.append(1);
            seq.append(LeanTween.value(gameObject, UpdateLayoutGroup, 0, 10, 0.7f).setEaseOutSine());
            seq.append(LeanTween.value(gameObject, UpdateLayoutGroup, 10, 0, 0.3f).setEaseSpring());
            seq.append(1);
            // The last step calls LoopAnimation again, which builds the next cycle only while
            // animated is still true.
            seq.append(gameObject, LoopAnimation);
        }

        private void UpdateLayoutGroup(float value)
        {
            layoutGroup.spacing = value;
        }

        private void AnimationCancel()
        {
            // Both objects are cancelled because the spacing tween runs on this object and the
            // bounce runs on the button.
            LeanTween.cancel(gameObject);
            LeanTween.cancel(hideButton.gameObject);
        }
    }
}
