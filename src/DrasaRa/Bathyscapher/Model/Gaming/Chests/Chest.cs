/*
 * Models one chest offered to the player: its configuration, a set of keyholes and a reward built
 * on demand. Keyholes exist only for non-ads chests with a level above zero, one per level. The
 * open tactic chosen at construction decides from their state when the chest counts as open.
 * CreateReward builds the ChestReward from the reward configuration and the current game state,
 * and only its first call has any effect. The nested Base class reads the chest's JSON
 * configuration.
 */
using UnityEngine;
using SimpleJSON;
using TorroLor;

using DrasaRa.Common;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming.Chests.OpenTactics;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;

namespace DrasaRa.Bathyscapher.Model.Gaming.Chests
{
	public class Chest : IChest
	{
		#region Public

		public Chest(Chest.Base baseData, Keyhole.Base keyholeData, ChestOpenTacticType tacticType, ChestsCommon commons)
		{
			this.BaseData = baseData;

			// Ads chests and level-0 chests get no keyhole array. KeyholesCount then reports 0 and
			// every keyhole index is invalid.
			if (this.BaseData.isAds == false && this.BaseData.level > 0)
			{
				this.CreateKeyholes(keyholeData);
			}

			// The tactic must be built after the keyholes, because the Fair and Probabilistic
			// tactics read KeyholesCount in their constructors.
			this.tactic = ChestOpenTacticBuilder.Build(tacticType, this, commons);
		}

		public Base BaseData { get; private set; }
		public ChestReward Reward { get; private set; }

		public int Id { get { return this.BaseData.Id; } }
		public int VisualId { get { return this.BaseData.visualId; } }
		public string Name { get { return this.BaseData.name; } }
		public bool IsAds { get { return this.BaseData.isAds; } }

		/// <summary>
		/// A chest without a keyhole array reports zero instead of failing.
		/// </summary>
		public int KeyholesCount { get { return this.keyholes != null ? this.keyholes.Length : 0; } }
		public int OpenedKeyholesCount
		{
			get
			{
				int count = 0;
				for (int i = 0; i < this.KeyholesCount; i++)
				{
					if (this.keyholes[i].IsOpen) count++;
				}

				return count;
			}
		}

		public bool IsOpen  { get { return this.tactic.IsOpen; } }

		public void CreateReward(
			Journey journey, 
			IGamingState gamingState,
			BathyscapheModule module,
			ResourceFactory factory,
			float goldAddValue)
		{
			// Once set, the reward is never replaced, so it reflects the game state at the first
			// call.
			if (this.Reward != null) return;

			this.Reward = new ChestReward(this.BaseData.rewardBase, gamingState, journey, module, factory, goldAddValue);
		}

		#endregion

		#region Keyholes

		public bool IsValidKeyholeIndex(int index)
		{
			return index >= 0 && index < this.KeyholesCount;
		}

		public Keyhole GetKeyhole(int index)
		{
			return this.IsValidKeyholeIndex(index) ? keyholes[index] : null;
		}

		IKeyhole IChest.GetKeyhole(int index)
		{
			return this.GetKeyhole(index);
		}

		public bool IsKeyholeOpen(int index)
		{
			if (this.IsValidKeyholeIndex(index) == false) return false;

			return this.GetKeyhole(index).IsOpen;
		}

		public void OpenKeyhole(int index)
		{
			// Out-of-range indices are ignored silently, with no exception.
			if (this.IsValidKeyholeIndex(index) == false) return;

			Keyhole keyhole = this.GetKeyhole(index);
			keyhole.Open(1);
		}

		#endregion

		#region Private

		private void CreateKeyholes(Keyhole.Base keyholeData)
		{
			// Level 3, for example, gives keyholes with indices 0, 1 and 2, each told its own
			// index.
			this.keyholes = new Keyhole[this.BaseData.level];
			for (int i = 0; i < this.keyholes.Length; i++)
			{
				this.keyholes[i] = new Keyhole(keyholeData, i);
			}
		}

		#endregion

		#region Classes

		public class Base : BaseEntity
		{
			public readonly int visualId;

			public readonly int level;

			/// <summary>
			/// Probability and timeBetweenChest are only stored here; this class does not read
			/// them.
			/// </summary>
			public readonly float probability;

			public readonly string name;

			public readonly bool isAds;

			public readonly ChestReward.Base rewardBase;
			
			public readonly long timeBetweenChest;

			public Base(JSONNode json) : base(json)
			{
				this.visualId = (int)json["visual_id"];

				this.level = json["level"].AsInt;

				this.probability = (json["probability"].AsFloat);

				this.name = json["name"].Value;

				this.isAds = json["ads"].AsBool;

				// The chest's reward settings come from the nested "rewards" object.
				this.rewardBase = new ChestReward.Base(json["rewards"]);

				this.timeBetweenChest = json["time_between_chest"].AsLong;
			}

		}

		#endregion

		#region Fields

		private Keyhole[] keyholes;

		private ChestOpenTactic tactic;

		#endregion

	} // class Chest

}
