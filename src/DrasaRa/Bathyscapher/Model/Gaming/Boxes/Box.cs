/*
 * Holds a box's hit points and its reward. Each Damage call removes one point and never goes below
 * zero, and the box counts as open once its points reach zero.
 */
using UnityEngine;

using SimpleJSON;

using DrasaRa.Common;

namespace DrasaRa.Bathyscapher.Model.Gaming.Boxes
{
	public class Box
	{
		public int baseHP;

		public readonly Reward reward;

		/// <summary>
		/// A starting hp of zero or less makes the box open at once.
		/// </summary>
		public Box(int hp, Reward reward)
		{
			this.baseHP = hp;
			this.HP = this.baseHP;
			this.reward = reward;
		}

		public int HP { get; private set; }

		public bool IsOpen 
		{ 
			get
			{
				return this.HP <= 0;
			}
		}

		public void Damage()
		{
			if (this.HP > 0) this.HP--;
		}

	} // class Box

}
