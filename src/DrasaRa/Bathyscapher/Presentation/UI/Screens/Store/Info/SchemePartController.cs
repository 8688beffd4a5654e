/*
 * Reports pointer down, up and click on a scheme part, merging the part's own pointer handlers
 * with the same events from a separate mark trigger, so a press on either reaches subscribers the
 * same way. Each public stream is built on first access and cached, so markTrigger must be
 * assigned by then. A click emits the serialized detail type rather than the pointer data.
 */
using System;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using UnityEngine;
using UnityEngine.EventSystems;
using UniRx;
using UniRx.Triggers;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.Info
{
    public class SchemePartController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        [SerializeField] private DetailType detailType;
        [SerializeField] private ObservableEventTrigger markTrigger;

        private IObservable<Null> onPointerDown;
        private IObservable<Null> onPointerUp;
        private IObservable<DetailType> onDetailSelected;

        private Subject<Null> onInnerPointerDown = new Subject<Null>();
        private Subject<Null> onInnerPointerUp = new Subject<Null>();
        private Subject<DetailType> onInnerClick = new Subject<DetailType>();

        public DetailType DetailType => detailType;
        public IObservable<Null> OnPointerDown => onPointerDown ?? (onPointerDown = onInnerPointerDown.Merge(markTrigger.OnPointerDownAsObservable().Select(_ => (Null) null)));
        public IObservable<Null> OnPointerUp => onPointerUp ?? (onPointerUp = onInnerPointerUp.Merge(markTrigger.OnPointerUpAsObservable().Select(_ => (Null) null)));
        public IObservable<DetailType> OnDetailSelected => onDetailSelected ?? (onDetailSelected = onInnerClick.Merge(markTrigger.OnPointerClickAsObservable().Select(_ => detailType)));

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            onInnerPointerDown.OnNext(null);
        }

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            onInnerPointerUp.OnNext(null);
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            onInnerClick.OnNext(detailType);
        }
    }
}
