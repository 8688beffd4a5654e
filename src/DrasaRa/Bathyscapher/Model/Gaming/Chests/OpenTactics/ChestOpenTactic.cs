/*
 * Decides from its keyholes when a chest counts as open. AlwaysOpenedTactic is always open.
 * FairOpenTactic rolls one winning keyhole and opens when that hole is opened.
 * ProbabilisticOpenTactic rolls how many opened keyholes are needed. Each roll happens once, in
 * the constructor, so the chest's keyholes must already exist.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.Gaming.Chests.OpenTactics
{
    public abstract class ChestOpenTactic
    {
        private Chest chest;

        protected ChestOpenTactic(Chest chest)
        {
            this.chest = chest;
        }

        public abstract bool IsOpen { get; }

        protected Chest Chest { get { return this.chest; } }
    }

    public sealed class AlwaysOpenedTactic : ChestOpenTactic
    {
        public AlwaysOpenedTactic() : base(null)
        {
            
        }

        public override bool IsOpen 
        {
            get { return true; }
        }

    } // class AlwaysOpenedTactic

    public sealed class FairOpenTactic : ChestOpenTactic
    {
        private int winHoleIndex;

        public FairOpenTactic(Chest chest) : base(chest)
        {
            // The maximum is excluded, so 4 keyholes give a winning index from 0 to 3. With no
            // keyholes this yields 0, which IsKeyholeOpen rejects, so the chest never opens.
            this.winHoleIndex = Random.Range(0, this.Chest.KeyholesCount);
        }

        public override bool IsOpen
        {
            get
            {
                return this.Chest.IsKeyholeOpen(this.winHoleIndex);
            }
        }

    } // class FairOpenTactic

    public sealed class ProbabilisticOpenTactic : ChestOpenTactic
    {
        private int winHoleCount;

        public ProbabilisticOpenTactic(Chest chest, float[] probs) : base(chest)
        {
            // The default requires every keyhole to be opened.
            this.winHoleCount = this.Chest.KeyholesCount;

            if (probs != null && probs.Length > 0)
            {
                // Hole count i + 1 wins with probs[i], and the last entry is reused. For example,
                // 4 keyholes with probs {0.1, 0.3} need 1 hole with 10% chance, otherwise 2 with
                // 30%, otherwise 3 with 30%, otherwise all 4.
                for (int i = 0; i < this.Chest.KeyholesCount - 1; i++)
                {
                    float prob = probs[Mathf.Min(i, probs.Length - 1)];
                    // A probability of 1 always wins its step, and 0 wins only when Random.value
                    // is exactly 0.
                    if (Random.value > prob) continue;

                    this.winHoleCount = i + 1;
                    break;
                }

                this.winHoleCount = Mathf.Min(this.winHoleCount, this.Chest.KeyholesCount);
            }
        }

        public override bool IsOpen
        {
            get
            {
                // With no keyholes the required count is 0, so this tactic reports the chest open
                // at once.
                return this.Chest.OpenedKeyholesCount >= this.winHoleCount;
            }
        }
    } // class ProbabilisticOpenTactic
}
