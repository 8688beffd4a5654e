/*
 * Turns presses and vertical drags on the wheel into three streams: a press signal, a running
 * vertical offset from the press point while dragging, and a release speed measured from the last
 * point where the pointer rested. A per-frame subscription, created on press and cleared on
 * release, keeps that rest point up to date. Both numeric values flip sign when `reversed` is set.
 */
using System;
using TorroLor;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.LuckyWheel
{
    public class LuckyWheelEventTrigger : EventTrigger
    {
        /// <summary>
        /// Length of the rest window in seconds, and also the divisor that turns a y offset into a
        /// speed.
        /// </summary>
        private const float DRAG_TIMER_PERIOD = .2f;
        /// <summary>
        /// Counts down each frame. Every drag event resets it, so it reaches zero only after the
        /// pointer has sent no drag for 0.2 s.
        /// </summary>
        private float dragTimer;
        
        /// <summary>
        /// Holds the per-frame subscription made on press. OnPointerUp clears it so the update
        /// stops between gestures.
        /// </summary>
        private CompositeDisposable disposables = new CompositeDisposable();
        public bool reversed;

        private Vector2 startPosition = new Vector2();
        /// <summary>
        /// Rest point that the release speed is measured from, moved by RxUpdate.
        /// </summary>
        private Vector2 periodPosition = new Vector2();
        private Vector2 currentPosition = new Vector2();

        private readonly Subject<Null> onDown = new Subject<Null>();

        public IObservable<Null> OnDown
        {
            get { return onDown; }
        }

        private readonly Subject<float> onUp = new Subject<float>();

        public IObservable<float> OnUp
        {
            get { return onUp; }
        }

        private readonly Subject<float> onDeviation = new Subject<float>();

        public IObservable<float> OnDeviation
        {
            get { return onDeviation; }
        }

        public override void OnPointerDown(PointerEventData data)
        {
            periodPosition = data.position;
            startPosition = data.position;
            currentPosition = data.position;
            
            // Each press adds one subscription, and it lives until the next OnPointerUp clears the
            // composite.
            Observable.EveryUpdate().Subscribe( x => RxUpdate(x)).AddTo(disposables);
            
            dragTimer = DRAG_TIMER_PERIOD;
            
           onDown.OnNext(null);
        }

        public override void OnPointerUp(PointerEventData data)
        {
            disposables.Clear();
            // Example: rest point y=200, release at y=260 gives (260-200)/0.2 = 300, or -300 when
            // reversed.
            onUp.OnNext(CalcuteYDistance(periodPosition, data.position) * (reversed ? -1 : 1));
        }

        public override void OnDrag(PointerEventData data)
        {
            currentPosition = data.position;
            dragTimer = DRAG_TIMER_PERIOD;
            // Measured from the press point, not the rest point. Example: press y=100, drag to
            // y=160 gives 60/0.2 = 300.
            onDeviation.OnNext(CalcuteYDistance(startPosition, currentPosition) * (reversed ? -1 : 1));
        }

        private void RxUpdate(long x)
        {
            dragTimer = dragTimer - Time.deltaTime;
            
            // Once the pointer has been still for the window, the rest point snaps to it. The
            // release speed then covers only movement made after that pause.
            if (dragTimer <= 0) 
            {
                periodPosition.x = currentPosition.x;
                periodPosition.y = currentPosition.y;
            }
        }

        private float CalcuteYDistance(Vector2 startPosition, Vector2 endPosition)
        {
            var distance = (endPosition.y - startPosition.y);
            var speed = distance / DRAG_TIMER_PERIOD;

            return speed;
        }
    }
}
