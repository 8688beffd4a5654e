/*
 * Keeps all the wave animators under this object moving in one direction. The IsWavesMoveDown
 * setter pushes each changed value to all of them, and Start pushes the initial value once.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Loader
{
    public class LoaderWavesController : MonoBehaviour
    {
        [SerializeField]
        private LoaderWaveAnimator[] waveAnimators;

        private bool isWavesMoveDown;

        public bool IsWavesMoveDown
        {
            get
            {
                return isWavesMoveDown;
            }

            set
            {
                // Unchanged values are ignored, which is why Start has to push the initial value
                // itself.
                if (isWavesMoveDown == value)
                {
                    return;
                }

                isWavesMoveDown = value;

                UpdateWaveAnimatorsDirection();
            }
        }

        private void Awake()
        {
            // Replaces the serialized array with the LoaderWaveAnimator components found, at Awake
            // time, on this object and its active children.
            waveAnimators = GetComponentsInChildren<LoaderWaveAnimator>();
        }

        private void Start()
        {
            UpdateWaveAnimatorsDirection();
        }

        private void UpdateWaveAnimatorsDirection()
        {
            foreach (var wave in waveAnimators)
            {
                wave.IsDown = IsWavesMoveDown;
            }
        }
    }
}
