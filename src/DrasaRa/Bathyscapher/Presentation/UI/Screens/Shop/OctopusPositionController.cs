/*
 * Makes this object follow a target transform: Start snaps it there, and Update then moves it a
 * frame-scaled fraction of the remaining distance.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Shop
{
    public class OctopusPositionController : MonoBehaviour
    {
        [SerializeField] private Transform position;
        [SerializeField] private float speedChangePosition = 50;

        public Vector3 Position
        {
            get { return position.position; }
        }

        private void Start()
        {
            transform.position = position.position;
        }

        private void Update()
        {
            // At 60 fps, t is about 50/60 ≈ 0.83. Lerp clamps t at 1, so a long frame snaps
            // straight to the target.
            transform.position = Vector3.Lerp(transform.position, position.position, speedChangePosition * Time.deltaTime);
        }
    }
}
