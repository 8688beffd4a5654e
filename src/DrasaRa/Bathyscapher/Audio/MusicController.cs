/*
 * Plays one clip from a list on the attached AudioSource each time the audio setting becomes
 * AllEnabled; other states do nothing here. After app initialization it follows AudioStateChanged
 * for its lifetime. The first call is made with randomPlayback forced to true and then set to
 * false, so the opening track is random and every later track steps through the list in order,
 * whatever the inspector value was.
 */
using DrasaRa.Bathyscapher.Initialization;
using DrasaRa.Bathyscapher.Model.Properties;
using UnityEngine;
using UnityEngine.Audio;
using UniRx;
using System.Collections.Generic;
using Zenject;

namespace DrasaRa.Bathyscapher.Audio
{
	[RequireComponent( typeof( AudioSource ) )]
	public class MusicController : MonoBehaviour
	{
		[SerializeField]
		private List<AudioClip> music;
		[SerializeField]
		private bool randomPlayback;

		private int currentClip;

		private System.IDisposable initSub;

		private AudioSource audioSource;
		private AudioSource AudioSource
		{
			get
			{
				// Looks the component up on first use and caches it.
				audioSource = audioSource ??  GetComponent<AudioSource>();
				return audioSource;
			}
		}

		[Inject]
		private void Inject(AppController appController)
		{
			initSub = appController.OnInitalizeComplete.Subscribe(OnInitalizeComplete);
		}

		private void Awake()
		{
			DontDestroyOnLoad(gameObject);
		}

		private void OnDestroy()
		{
			RxUtils.SafeUnsubscribe(ref initSub);
		}

        public void Play()
        {
			if ( randomPlayback )
			{
				// music must hold at least one clip; with an empty list both branches fail to
				// index.
				AudioSource.clip = music[Random.Range( 0, music.Count )];
			}
			else
			{
				// The index is moved before use, so starting from 0 the first in-order clip is
				// index 1; with 3 clips the order is 1, 2, 0, 1.
				currentClip++;
				currentClip = currentClip % music.Count;

				AudioSource.clip = music[currentClip];
			}

            AudioSource.Play();
        }

		private void OnInitalizeComplete(AppController appController)
		{
			RxUtils.SafeUnsubscribe(ref initSub);

			appController.GameController
						.PropertiesManager
						.AudioStateChanged
						.Subscribe(AudioStateChanged)
						.AddTo(this);

            //  set random for start play
            randomPlayback = true;
			AudioStateChanged( appController.GameController.PropertiesManager.CurrentAudioState );
            // Cleared after the first play, so later plays always go in order.
            randomPlayback = false;
		}

		private void AudioStateChanged(PropertiesManager.AudioState state)
		{
			if ( state == PropertiesManager.AudioState.AllEnabled )
			{
				Play();
			}
		}
	}
}
