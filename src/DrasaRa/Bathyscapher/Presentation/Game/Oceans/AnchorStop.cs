/*
 * Freezes whatever body collides with this object by making its rigidbody kinematic, so physics no
 * longer moves it.
 */
namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans
{
    public class AnchorStop : UnityEngine.MonoBehaviour
    {
        private void OnCollisionEnter2D(UnityEngine.Collision2D other)
        {
            other.rigidbody.isKinematic = true;
        }
    }
}
