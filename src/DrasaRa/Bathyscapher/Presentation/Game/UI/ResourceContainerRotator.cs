/*
 * Tilts a 2D rigidbody to follow device tilt. Start stores the current accelerometer reading as
 * the neutral pose. Every rotationUpdateInterval seconds, LateUpdate turns the calibrated reading
 * into a target angle, and Update eases the body toward that angle each frame with MoveRotation.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.Game.UI
{
    public class ResourceContainerRotator : MonoBehaviour
    {
        Quaternion calibrationQuaternion;
        Rigidbody2D body;
        float rotation;
        /// <summary>
        /// Countdown in seconds to the next accelerometer sample.
        /// </summary>
        float timeToUpdateRotation;

        [SerializeField]
        private float rotationUpdateInterval = 0.1f;
        
        [SerializeField]
        float speed = 30.0f;

        [SerializeField]
        float tilt = 3.0f;

        [SerializeField]
        float smoothRotateSpeed = 3.0f;


        void Awake()
        {
            timeToUpdateRotation = rotationUpdateInterval;
            body = GetComponent<Rigidbody2D>();
        }

        void Start()
        {
            CalibrateAccelerometer();
        }

        void LateUpdate()
        {
            timeToUpdateRotation -= Time.deltaTime;
            if (timeToUpdateRotation <= 0)
            {
                UpdateRotation();
                timeToUpdateRotation = rotationUpdateInterval;
            }
        }

        void Update()
        {
            // The lerp factor is deltaTime × smoothRotateSpeed: at 60 fps with 3, each frame
            // covers about 5% of the remaining gap.
            float newRotation = Mathf.Lerp(body.rotation, rotation, Time.deltaTime * smoothRotateSpeed);
            body.MoveRotation(newRotation);
        }
        
        void UpdateRotation()
        {
            Vector3 acceleration = Input.acceleration;
            Vector3 fixedAcceleration = FixAcceleration(acceleration);
            Vector3 movement = new Vector3(fixedAcceleration.x, 0.0f, fixedAcceleration.y);
            // Only the calibrated x component is used. With the defaults speed 30 and tilt 3, an x
            // of 0.1 gives a 9-degree target.
            rotation = movement.x * speed * tilt;
        }

        void CalibrateAccelerometer()
        {
            Vector3 accelerationSnapshot = Input.acceleration;
            // This rotation takes the flat, face-up reading (0,0,-1) to the current reading, so
            // its inverse maps the current pose back to flat.
            Quaternion rotateQuaternion =
                Quaternion.FromToRotation(new Vector3(0.0f, 0.0f, -1.0f), accelerationSnapshot);
            calibrationQuaternion = Quaternion.Inverse(rotateQuaternion);
        }

        Vector3 FixAcceleration(Vector3 acceleration)
        {
            
            Vector3 fixedAcceleration = calibrationQuaternion * acceleration;
            return fixedAcceleration;
        }
    }
}
