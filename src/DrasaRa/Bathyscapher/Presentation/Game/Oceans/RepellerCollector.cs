/*
 * On Awake, sizes its box trigger to 10 units wide and the full screen height. It then collects
 * each basic resource whose collider enters the trigger, passing the same pair of flags every
 * time.
 */
using DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration;
using DrasaRa.Common.CameraUtils;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans
{
    public class RepellerCollector : MonoBehaviour
    {
        private IScreenData screenData;
        private BoxCollider2D boxCollider;

        private BoxCollider2D BoxCollider =>
            boxCollider ?? (boxCollider = GetComponent<BoxCollider2D>());

        [Inject]
        private void Inject(IScreenData screenData)
        {
            this.screenData = screenData;
        }

        private void Awake()
        {
            BoxCollider.size = new Vector2(10f, screenData.ScreenSize.y);
        }
        
        private void OnTriggerEnter2D(Collider2D other)
        {
            // Colliders without a BasicResourceBehaviour are ignored.
            var behaviour = other.GetComponent<BasicResourceBehaviour>();

            if (behaviour == null)
            {
                return;
            }

            behaviour.Collect(false, true);
        }
    }
}
