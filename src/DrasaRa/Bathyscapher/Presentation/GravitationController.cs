/*
 * Points 2D physics gravity along the device's accelerometer on every physics step, keeping the
 * gravity magnitude captured at Start. Disabling the component restores the starting direction.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation
{
    public class GravitationController : MonoBehaviour
    {
        private Vector2 defaultAcceleration;
        
        private float gravityMagnitude;

        public float minMagnitude = 0.01f;
        
        private void Start()
        {
            gravityMagnitude = Physics2D.gravity.magnitude;
            defaultAcceleration = Physics2D.gravity.normalized;
        }

        private void OnDisable()
        {
            Physics2D.gravity = defaultAcceleration * gravityMagnitude;
        }

        private void FixedUpdate()
        {
            var gravity = (Vector2)Input.acceleration.normalized;
            // The cast drops z after normalizing. A reading of (0.05, 0, -1) leaves xy at about
            // (0.05, 0) with a squared length of 0.0025, below the 0.01 default, so the starting
            // direction is used.
            if (gravity.sqrMagnitude < minMagnitude)
            {
                gravity = defaultAcceleration;
            }
            else
            {
                // Rescales the 2D part to unit length before the stored magnitude is applied.
                gravity.Normalize();
            }
            
            Physics2D.gravity = gravity * gravityMagnitude;
        }
    }
}
