/*
 * Once the shared audio mixer controller has been injected, Start switches the mixer to its
 * settings for the afloat scene.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Audio
{
    public class AfloatSceneAudioMixerController : MonoBehaviour
    {
        private AudioMixerController audioMixerController;

        [Zenject.Inject]
        private void Inject(AudioMixerController audioMixerController)
        {
            this.audioMixerController = audioMixerController;
        }

        private void Start()
        {
            audioMixerController.SetParametersForAfloatScene();
        }
    }
}
