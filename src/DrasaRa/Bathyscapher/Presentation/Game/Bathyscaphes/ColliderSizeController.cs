/*
 * Keeps a 2D capsule collider matched to the bathyscaphe's reported size minus a padding. For
 * example, a size of (300,120) with a padding of (20,10) gives a collider of (280,110).
 */
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes
{
    public class ColliderSizeController : MonoBehaviour
    {
        public Vector2 padding;
        
        [SerializeField]
        private BathyscapheController controller;

        private CapsuleCollider2D collider;

        private System.IDisposable subscription;
        
        private void Awake()
        {
            if (controller == null)
            {
                controller = GetComponent<BathyscapheController>();
            }

            collider = GetComponent<CapsuleCollider2D>();
        }

        private void Start()
        {
            // Subscribes in Start, after Awake has resolved both components.
            subscription = controller.OnSizeUpdate.Subscribe(BathyscapheSizeUpdated);
        }
        
        private void OnDestroy()
        {
            subscription.SafeUnsubscribe();
        }

        private void BathyscapheSizeUpdated(Vector2 size)
        {
            collider.size = size - padding;
        }
    }
}
