/*
 * Marks a target for items of one drop type and registers itself with the injected DropItemSystem.
 * It registers on enable when autoregister is set, unregisters on disable only when
 * unregisterOnDisable is set, and unregisters on destroy. The registered flag stops a re-enabled
 * receiver from registering twice. ItemDelievered publishes an arrival through OnItemDelievered.
 */
using UnityEngine;
using System;
using UniRx;
using Zenject;
using TorroLor;

namespace DrasaRa.Bathyscapher.Presentation.UI.DropItems
{
    public class DropItemReceiver : MonoBehaviour
    {
        [SerializeField]
        private DropItemType dropType;

        [SerializeField]
        private bool unregisterOnDisable;

        [Tooltip ("Нужно, если рендер происходит какой-то нестандартной камерой")]
        [SerializeField]
        private Camera targetCamera;

        [SerializeField]
        private bool autoregister = true;
        
        private DropItemSystem system;
        /// <summary>
        /// Tracks whether RegisterReceiver has been called without a matching unregister from
        /// OnDisable.
        /// </summary>
        private bool registered = false;

        private UniRx.Subject<Null> onItemDelievered = new UniRx.Subject<Null>();
		
        #region Properties

        public DropItemType DropType { get { return dropType; } }
        public bool DropPositionIsScreenPoint { get { return targetCamera != null; } }
        
        /// <summary>
        /// With a target camera, the world position is projected to a screen point. Otherwise the
        /// world position is returned with z dropped.
        /// </summary>
        public Vector2 DropPosition {
            get {
                if (DropPositionIsScreenPoint) {
                    return RectTransformUtility.WorldToScreenPoint(targetCamera, transform.position);
                } else {
                    return transform.position;
                }
            }
        }

        public IObservable<Null> OnItemDelievered
        {
            get { return onItemDelievered; }
        }
		#endregion

        [Inject]
        private void Inject (DropItemSystem system)
        {
            this.system = system;
        }

        public void ItemDelievered ()
        {
            onItemDelievered.OnNext(null);
        }

        private void OnEnable ()
        {
            // OnEnable calls into system, which Inject must have set beforehand.
            if (registered || !autoregister)
                return;

            system.RegisterReceiver(this);
            registered = true;
        }

        private void OnDisable ()
        {
            if (!registered || !unregisterOnDisable)
                return;

            system.UnregisterReceiver(this);
            registered = false;
        }

        void OnDestroy()
        {
            system.UnregisterReceiver(this);
        }
    }
}
