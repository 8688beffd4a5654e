/*
 * In the game scene, switches the shared mixer's lowpass between the with-screen cutoffs while a
 * UI screen is on top and the fully open ocean cutoff once all screens close. Start also sets the
 * filter from IsHasAnyScreen, so the filter fits the current screens before any event arrives.
 * Both subscriptions end with this component.
 */
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using UnityEngine;
using UniRx;
using Zenject;

namespace DrasaRa.Bathyscapher.Audio
{
	public class GameSceneAudioMixerController : MonoBehaviour
	{
		private ScreenSystem screenSystem;
		private AudioMixerController audioMixerController;
		
	    [Inject]
	    private void Inject(ScreenSystem screenSystem, AudioMixerController audioMixerController)
        {
			this.audioMixerController = audioMixerController;
			this.screenSystem = screenSystem;
		}

		private void Start()
		{
			screenSystem.OnScreenOnTop
				.Subscribe(_ => OnScreenOnTop())
				.AddTo(this);
			screenSystem.OnAllScreenClosed
				.Subscribe(_ => OnAllScreenClosed())
				.AddTo(this);

			if (screenSystem.IsHasAnyScreen)
			{
				this.audioMixerController.SetLowpassHzWithAnyScreen();
			}
			else
			{
				this.audioMixerController.SetLowpassHzInOcean();
			}
		}

		private void OnScreenOnTop()
		{
			this.audioMixerController.SetLowpassHzWithAnyScreen();
		}

		private void OnAllScreenClosed()
		{
			this.audioMixerController.SetLowpassHzInOcean();
		}
	}
}
