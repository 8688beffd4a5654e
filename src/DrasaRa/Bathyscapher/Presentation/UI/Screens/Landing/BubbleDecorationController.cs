/*
 * Makes a decoration drift without end. Each pass waits a random delay between minDelay and
 * maxDelay, then tweens the local position over time seconds to a random point within radius of
 * the parent's origin. Completion starts the next pass.
 */
namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Landing
{
    using UnityEngine;

    public class BubbleDecorationController : MonoBehaviour
    {
        [SerializeField]
        private int radius = 3;

        [SerializeField]
        private float time = 3f;

        [SerializeField]
        private float minDelay = 0.1f;

        [SerializeField]
        private float maxDelay = 0.3f;

        private void Start()
        {
            this.Animate();
        }

        private void Animate()
        {
            Vector2 angle = Random.insideUnitCircle * this.radius;
            float delay = Random.Range(this.minDelay, this.maxDelay);
            this.gameObject.LeanMoveLocal(angle, this.time).setDelay(delay).setOnComplete(this.Animate).setEaseInOutQuad();
        }
    }
}
