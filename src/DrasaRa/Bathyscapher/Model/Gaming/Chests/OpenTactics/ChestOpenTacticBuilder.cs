/*
 * Maps a tactic type to a new open tactic for the given chest. Only the probabilistic tactic
 * receives the shared hard-mode probabilities, and any unlisted type falls back to the fair
 * tactic.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.Gaming.Chests.OpenTactics
{
    public static class ChestOpenTacticBuilder
    {
        public static ChestOpenTactic Build(ChestOpenTacticType tacticType, Chest chest, ChestsCommon commons)
        {
            switch (tacticType)
            {
                case ChestOpenTacticType.Fair:
                    return new FairOpenTactic(chest);
                case ChestOpenTacticType.Probabilistic:
                    return new ProbabilisticOpenTactic(chest, commons.HardmodeProbabilities);
                case ChestOpenTacticType.AlwaysOpened:
                    return new AlwaysOpenedTactic();
            }

            return new FairOpenTactic(chest);
        }

    } // class ChestOpenTacticBuilder

} // namespace DrasaRa.Bathyscapher.Model.Gaming.Chests.OpenTactics
