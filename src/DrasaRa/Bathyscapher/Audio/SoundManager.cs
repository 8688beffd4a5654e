/*
 * Plays one-shot effects by type: it looks the entry up in the container, takes a clip, and sends
 * it to the ocean or UI audio source by the entry's place. A play flag blocks every sound while
 * the audio state is Mute; it is set from the current state when app initialization completes and
 * updated on each later change.
 */
using DrasaRa.Bathyscapher.Initialization;
using DrasaRa.Bathyscapher.Model.Properties;
using UnityEngine;
using UniRx;
using System;
using Zenject;

namespace DrasaRa.Bathyscapher.Audio
{
	public class SoundManager : MonoBehaviour
	{
		[SerializeField]
		private SoundContainer soundContainer;

		[SerializeField]
		private AudioSource UIAudioSource;
		[SerializeField]
		private AudioSource oceanAudioSource;

		private IDisposable initSub;

		/// <summary>
		/// False until initialization completes, so Play does nothing before then.
		/// </summary>
		private bool play;

		[Inject]
		private void Inject(AppController appController)
		{
			initSub = appController.OnInitalizeComplete.Subscribe( OnInitalizeComplete );
		}

		private void Awake()
		{
			DontDestroyOnLoad(this);
		}

		private void OnInitalizeComplete( AppController appController )
		{
			RxUtils.SafeUnsubscribe(ref initSub);

			play = appController.GameController.PropertiesManager.CurrentAudioState == PropertiesManager.AudioState.Mute ? false : true;
			appController.GameController
						.PropertiesManager
						.AudioStateChanged
						.Subscribe( AudioStateChanged )
						.AddTo( this );
		}

		/// <summary>
		/// The default -1 lets the entry pick a clip; a non-negative number asks for that exact
		/// clip.
		/// </summary>
		public void Play(TypesOfSound type, int number = -1)
		{
			if (!play)
				return;

			var resource = soundContainer.GetByType(type);
			if (resource == null)
				return;

			var clip = resource.GetClip(number);
			if(clip == null)
				return;

			// Entries with any other place get no sound.
			if(resource.Place == PlacesOfSound.Ocean)
			{
				oceanAudioSource.PlayOneShot(clip);
			}
			else if (resource.Place == PlacesOfSound.UI)
			{
				UIAudioSource.PlayOneShot(clip);
			}
		}

		private void AudioStateChanged(PropertiesManager.AudioState state)
		{
			play = state == PropertiesManager.AudioState.Mute ? false : true;
		}
	}
}
