/*
 * Asset listing sound entries, each with a place, a type and a clip list. GetByType returns the
 * first entry whose type matches, or null. An entry returns the clip at a given index, or, when
 * the index is negative, a random clip or the next one in turn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace DrasaRa.Bathyscapher.Audio
{
	[CreateAssetMenu(menuName = "Audio", fileName = "SoundResources")]
	public class SoundContainer : ScriptableObject
	{
		[Serializable]
		public class ResourceSound
		{
			[SerializeField]
			private PlacesOfSound place;
			[SerializeField]
			private TypesOfSound type;
			[SerializeField]
			private List<AudioClip> clips;

			/// <summary>
			/// Not serialized; the in-turn cursor starts at 0 on load, so the first in-turn pick is
			/// index 1.
			/// </summary>
			private int number;

			[SerializeField]
			private bool randomPlay = true;


			public PlacesOfSound Place { get { return place; } }
			public TypesOfSound Type { get { return type; } }
			public IList<AudioClip> Clips { get { return clips; } }

			/// <summary>
			/// Depends on the flag ' randomPlay ', the number will change or not.
			/// </summary>
			public AudioClip GetClip(int neededNumber)
			{
				// A non-negative index skips the cursor; the caller must keep it below
				// Clips.Count.
				if (neededNumber >= 0)
				{
					return clips[neededNumber];
				}

				if(randomPlay)
				{
					number = UnityEngine.Random.Range(0, clips.Count);
				}
				else
				{
					// With 3 clips and the cursor at 2 this wraps to 0.
					number++;
					number = number % clips.Count;
				}

				return clips[number];
			}
		}

		[SerializeField]
		private ResourceSound[] soundsData;


		public ResourceSound GetByType(TypesOfSound type)
		{
			foreach (var sound in soundsData)
			{
				if (sound.Type == type)
				{
					return sound;
				}
			}

			return null;
		}
	}
}
