/*
 * Sets exposed AudioMixer parameters (master, music and sound volumes, and the music and ocean
 * lowpass cutoffs) from the player's audio setting and from scene and screen state. The object
 * survives scene loads. Start applies the afloat cutoff. Injection subscribes to app
 * initialization; when that completes, the controller drops that subscription, follows
 * PropertiesManager.AudioStateChanged for its own lifetime and applies the current state at once.
 * The scene and screen setters are public so per-scene controllers can call them on this shared
 * instance.
 */
using DrasaRa.Bathyscapher.Model.Properties;
using UnityEngine;
using UnityEngine.Audio;
using UniRx;
using Zenject;

namespace DrasaRa.Bathyscapher.Audio
{
	public class AudioMixerController : MonoBehaviour
	{
		[SerializeField]
		private AudioMixer mixer;

		[SerializeField]
		private float lowpassMusicHzForGameSceneWithAnyScreen;
		[SerializeField]
		private float lowpassOceanSoundHzForGameSceneWithAnyScreen;
		[SerializeField]
		private float lowpassMusicHzForTransitScene;
		[SerializeField]
		private float lowpassMusicHzForAfloatScene;


		/// <summary>
		/// Mixer volumes are in decibels: -80 dB is the mixer's floor and 0 dB is unity gain.
		/// </summary>
		private const int mute = -80;
		private const int normalVolume = 0;
		/// <summary>
		/// A cutoff at the top of the audible range, so the lowpass lets everything through.
		/// </summary>
		private const int maxHz = 22000;

		private const string allVolumeKey = "AllVolume";
		private const string musicVolumeKey = "MusicVolume";
		private const string soundsVolumeKey = "SoundsVolume";

		private const string musicLowpassKey = "MusicLowpass";
		private const string soundOceanLowpassKey = "SoundOceanLowpass";


		private System.IDisposable initSub;

		[Inject]
		private void Inject(AppController appController)
		{
			initSub = appController.OnInitalizeComplete
										.Subscribe(OnInitalizeComplete);
		}

		private void Awake()
		{
			DontDestroyOnLoad(gameObject);
		}

		private void Start()
		{
			SetParametersForAfloatScene();
		}

		private void OnDestroy()
		{
			RxUtils.SafeUnsubscribe(ref initSub);
		}

		public void SetAllEnabled()
		{
			mixer.SetFloat(allVolumeKey, normalVolume);
			mixer.SetFloat(musicVolumeKey, normalVolume);
			mixer.SetFloat(soundsVolumeKey, normalVolume);
		}

		public void SetSoundOnly()
		{
			mixer.SetFloat(allVolumeKey, normalVolume);
			mixer.SetFloat(musicVolumeKey, mute);
			mixer.SetFloat(soundsVolumeKey, normalVolume);
		}

		/// <summary>
		/// Silences through the master parameter alone and puts the group volumes back to unity.
		/// </summary>
		public void SetMute()
		{
			mixer.SetFloat(allVolumeKey, mute);
			mixer.SetFloat(musicVolumeKey, normalVolume);
			mixer.SetFloat(soundsVolumeKey, normalVolume);
		}

		public void SetLowpassHzWithAnyScreen()
		{
			mixer.SetFloat(musicLowpassKey, lowpassMusicHzForGameSceneWithAnyScreen);
			mixer.SetFloat(soundOceanLowpassKey, lowpassOceanSoundHzForGameSceneWithAnyScreen);
		}

		public void SetLowpassHzInOcean()
		{
			mixer.SetFloat(musicLowpassKey, maxHz);
			mixer.SetFloat(soundOceanLowpassKey, maxHz);
		}

		/// <summary>
		/// Touches only the music cutoff; the ocean cutoff keeps its last value.
		/// </summary>
		public void SetParametersForAfloatScene()
		{
			mixer.SetFloat(musicLowpassKey, lowpassMusicHzForAfloatScene);
		}

		public void SetParametersForTransitScene()
		{
			mixer.SetFloat(musicLowpassKey, lowpassMusicHzForTransitScene);
		}

		private void AudioStateChanged(PropertiesManager.AudioState state)
		{
			switch (state)
			{
				case PropertiesManager.AudioState.AllEnabled:
					SetAllEnabled();
					break;
				case PropertiesManager.AudioState.SoundOnly:
					SetSoundOnly();
					break;
				case PropertiesManager.AudioState.Mute:
					SetMute();
					break;
				// Any state not listed falls back to full sound.
				default:
					SetAllEnabled();
					break;
			}
		}

		private void OnInitalizeComplete(AppController appController)
		{
			// Dropped first so this handler runs only once, even if the init stream emits again.
			RxUtils.SafeUnsubscribe(ref initSub);

			// AddTo ends this subscription when this component is destroyed.
			appController.GameController
						.PropertiesManager
						.AudioStateChanged
						.Subscribe(AudioStateChanged)
						.AddTo(this);

			// Applies the stored setting now, without waiting for the next change.
			AudioStateChanged(appController.GameController.PropertiesManager.CurrentAudioState);
		}
	}
}
