/*
 * On start in the transit scene, sets the shared mixer's music lowpass through
 * SetParametersForAfloatScene, which uses the afloat cutoff.
 */
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Audio
{
	public class TransitSceneAudioMixerController : MonoBehaviour
	{
		private AudioMixerController audioMixerController;

		[Inject]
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
