/*
 * Spins its object around Vector3.back by speed degrees per second, scaled by frame time. The
 * default of 270 makes three quarters of a turn each second.
 */
using UnityEngine;

namespace TorroLor.Clans.Components
{
    class BBClansRotator : MonoBehaviour
    {
        public float speed = 270.0f;
        void Update()
        {
            this.gameObject.transform.Rotate(Vector3.back, speed * Time.deltaTime);
        }
    }
}
