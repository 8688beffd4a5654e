/*
 * Moves a floating ocean item sideways at a random speed while it tilts back and forth. Each
 * OnEnable picks a new speed and a new base tilt and resets the motion to the left. Each
 * LateUpdate then swings the tilt along a sine over time and rotates the motion direction by that
 * swing. Ricochet can replace the motion with a reflected, slower vector when a collider on
 * layerMask lies toward another transform.
 */
#region Usings

using System;
using DrasaRa.Common;
using UnityEngine;

#endregion

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans
{
    public class SwimingBehaviour : MonoBehaviour
    {
        public Vector3 startRotation = new Vector3(0f, 0f, 0f);
        /// <summary>
        /// The base tilt is drawn between startRotation - rotationSpread and startRotation +
        /// rotationSpread, per axis; with the defaults, z falls in -10..10.
        /// </summary>
        public Vector3 rotationSpread = new Vector3(0f, 0f, 10f);

        public float minMoveSpeed = 50f;
        public float maxMoveSpeed = 100f;

        public float shakeFreqCoefficient = 1f;
        public float ricochetSpeedScale = 0.1f;

        [SerializeField]
        private LayerMask layerMask = default;

        /// <summary>
        /// Velocity in world units per second before the speedOrigin multiplier; public so other
        /// code may set it, and not serialized, so each enable sets it again.
        /// </summary>
        [NonSerialized]
        public Vector2 moveVector = Vector2.zero;

        private Transform targetTransform;
        private float speed = 0f;
        private float time = 0f;
        private Vector3 angle = new Vector3(0f, 0f, 0f);

        public float SpeedOrigin
        {
            get => speedOrigin;
            set
            {
                // Zero and negative values become 0.1, so an item can slow down but never stop or
                // move backward; for example, 0 becomes 0.1 and 2 stays 2.
                if (value <= 0)
                {
                    value = 0.1f;
                }
                
                speedOrigin = value;
            }
        }

        private float speedOrigin = 1f;

        private void Awake()
        {
            // Tilting a child sprite, when there is one, keeps the root's translation separate
            // from the visual rotation.
            var spriteRenderer = GetComponentInChildren<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                targetTransform = spriteRenderer.transform;
            }
            else
            {
                targetTransform = transform;
            }
        }

        public void Ricochet(Transform other)
        {
            var direction = other.position - transform.position;
            var hit = Physics2D.Raycast(transform.position, direction.normalized, direction.sqrMagnitude, layerMask);
            if (hit.collider != null)
            {
                // Reflects the direction to the other object about the hit normal; the new speed
                // is speed * ricochetSpeedScale, for example 80 * 0.1 = 8, so the item drifts away
                // slowly.
                var newMoveVector = Vector2.Reflect(direction.normalized, hit.normal).normalized;
                moveVector = newMoveVector * speed * ricochetSpeedScale;
            }
        }

        private void OnEnable()
        {
            // Chosen once per enable in [minMoveSpeed, maxMoveSpeed]; every item starts moving
            // straight left.
            speed = UnityEngine.Random.Range(minMoveSpeed, maxMoveSpeed);
            moveVector = Vector2.left * speed;
            angle = VectorUtils.Range(startRotation - rotationSpread, startRotation + rotationSpread);
            targetTransform.rotation = Quaternion.Euler(angle);
            time = 0;
        }
        
        private void LateUpdate()
        {
            time += Time.deltaTime * shakeFreqCoefficient;
            var angleZ = angle;
            // Only z swings, between -angle.z and +angle.z; shakeFreqCoefficient sets how fast the
            // swing runs.
            angleZ.z *= Mathf.Sin(time);
            // Multiplying by Time.deltaTime makes the motion frame-rate independent, and the
            // direction follows the current swing.
            transform.Translate(moveVector.Rotate(angleZ.z) * Time.deltaTime * speedOrigin, Space.World);
            targetTransform.rotation = Quaternion.Euler(angleZ);
        }
    }
}
