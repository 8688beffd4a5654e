/*
 * Turns pointer and drag events on this UI element into an angle around the center transform and
 * publishes them through four observables. Pointer-down and drag carry the angle in degrees.
 * Pointer-up and end-drag carry only a null signal. Subscribers read a rotation gesture from these
 * streams without handling raw event data.
 */
using UnityEngine;
using TorroLor;
using System;
using UniRx;
using UnityEngine.EventSystems;

namespace DrasaRa.Bathyscapher.Presentation.UI
{
    public class CircularEventTrigger : MonoBehaviour, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField]
        private RectTransform center;

        private Subject<float> onDrag = new Subject<float>();
        private Subject<Null> onEndDrag = new Subject<Null>();
        private Subject<Null> onPointerUp = new Subject<Null>();
        private Subject<float> onPointerDown = new Subject<float>();

        #region Properties

        public IObservable<float> OnDragEvent
        {
            get { return onDrag; }
        }

        public IObservable<Null> OnEndDragEvent
        {
            get { return onEndDrag; }
        }

        public IObservable<float> OnPointerDownEvent
        {
            get { return onPointerDown; }
        }

        public IObservable<Null> OnPointerUpEvent
        {
            get { return onPointerUp; }
        }

        #endregion

        public void OnDrag(PointerEventData eventData)
        {
            float angle = GetCurrentAngle(eventData);
            onDrag.OnNext(angle);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            onEndDrag.OnNext(null);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            float angle = GetCurrentAngle(eventData);
            onPointerDown.OnNext(angle);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            onPointerUp.OnNext(null);
        }

        /// <summary>
        /// The pointer position is mapped into world space through Camera.main, so a main camera
        /// must exist. Only x and y of the offset from the center are used.
        /// </summary>
        private float GetCurrentAngle(PointerEventData eventData)
        {
            var screenPos = Camera.main.ScreenToWorldPoint(eventData.position);
            var direction = new Vector2(screenPos.x - center.position.x, screenPos.y - center.position.y);
            // Atan2 with x first measures from the up axis, and negating makes angles grow
            // counterclockwise. A point straight above gives 0, one to the right gives -90 and one
            // to the left gives 90, within ±180.
            float angle = Mathf.Atan2(direction.x, direction.y) * Mathf.Rad2Deg;
            return -angle;
        }
    }
}
