/*
 * Models a chest keyhole whose level is worn down by keys. Base reads a depth in km and a level
 * probability table from JSON and rolls a starting level from that table.
 */
using System;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Common;
using SimpleJSON;
using UniRx;

namespace DrasaRa.Bathyscapher.Model.Gaming.Chests
{
	public class Keyhole : IKeyhole
	{
		public class Base
		{
			public const int minLevel = 1;

			public readonly int km;
			private float[] probabilities;

			public Base(JSONNode json)
			{
				km = json["km"].AsInt;

				JSONNode probsNode = json["probs"];
				probabilities = new float[probsNode.Count];

				for (int i = 0; i < probabilities.Length; ++i)
				{
					probabilities[i] = probsNode[i].AsFloat;
				}
			}

			public int GetRandomLevel()
			{
				// Index i maps to level i + 1, so with probs 0.5, 0.3 and 0.2 a roll of index 2
				// gives level 3; any negative index becomes level 1.
				int res = RandomUtils.GetRandomIndexFromProbabilityArray(probabilities);
				++res;

				if (res < minLevel)
				{
					return minLevel;
				}

				return res;
			}
		}

		private readonly IntReactiveProperty level = new IntReactiveProperty();
			
		public Keyhole(Base keyholeData, int index)
		{
			Index = index;
			int value = Base.minLevel;

			// When ChestsProcessor has no keyhole table for the depth, the keyhole starts at
			// minLevel.
			if (keyholeData != null)
			{
				value = keyholeData.GetRandomLevel();
			}

			level.Value = value;
		}

		public int Index { get; private set; }
		public int Level { get { return level.Value; } }
		public bool IsOpen { get { return Level <= 0; } }
		public IObservable<int> OnLevelChanged { get { return level; } }

		public void Open(int levelCount)
		{
			// Level never goes below 0, and 0 means open. Example: level 3 opened by 2 leaves 1,
			// and opened by 5 leaves 0.
			int tmpLevel = Level - levelCount;
			level.Value = tmpLevel > 0 ? tmpLevel : 0;
		}
	}
}
