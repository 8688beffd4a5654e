/*
 * Exposes teleport status flags and the current Journey, plus operations that apply a teleport or
 * clan battle and top rewards. Each operation reports completion through a callback block. The
 * teleport members match those of IGamingManager, and the teleport's success callback is optional.
 */
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;

namespace DrasaRa.Bathyscapher.Model.Core.Providing
{
    public interface IGamingManagerProvider
    {
        bool TeleportIsActive { get; }
        bool TeleportWaiting { get; }
        bool TeleportIsShow { get; }

        Journey Journey { get; }

        void ApplyTeleport(TeleportData teleport, Block successCallback = null);

        void ApplyClanBattleReward(int battlePosition, Block onSuccess);
        void ApplyClanTopReward(int topPosition, Block onSuccess);
    }
}
