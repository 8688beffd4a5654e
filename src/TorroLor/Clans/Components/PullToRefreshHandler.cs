/*
 * Relays EventSystem pointer down, pointer up, drag begin and drag end on its object to four
 * UnityEvents. PullToRefresh subscribes to these after adding this component to the scroll object
 * at runtime. The interface methods are implemented explicitly and drop the event data, so other
 * code reaches them only through the exposed UnityEvent properties.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace TorroLor.Clans.Components
{
    // ReSharper disable once InconsistentNaming
    class PullToRefreshHandler : MonoBehaviour, 
        IPointerDownHandler, 
        IPointerUpHandler,
        IBeginDragHandler,
        IEndDragHandler
    {
        private UnityEvent onPointerDown = new UnityEvent();
        private UnityEvent onPointerUp = new UnityEvent();
        private UnityEvent onBeginDrag = new UnityEvent();
        private UnityEvent onEndDrag = new UnityEvent();

        internal UnityEvent OnPointerDown => onPointerDown;
        internal UnityEvent OnPointerUp => onPointerUp;
        internal UnityEvent OnBeginDrag => onBeginDrag;
        internal UnityEvent OnEndDrag => onEndDrag;

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            onPointerDown.Invoke();
        }

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            onPointerUp.Invoke();
        }

        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData) {
		    onBeginDrag.Invoke();
	    }

	    void IEndDragHandler.OnEndDrag(PointerEventData eventData) {
		    onEndDrag.Invoke();
	    }
    }
}
