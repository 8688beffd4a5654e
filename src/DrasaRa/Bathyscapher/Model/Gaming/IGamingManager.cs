/*
 * Game-level manager that exposes the gaming state, publishes recalculation and teleport events,
 * and creates and applies lucky wheel rewards. A teleport flows through ApplyTeleport, an
 * enumerator-based TeleportTick and SetTeleportEnded. The OnTeleportShowStarted and
 * OnTeleportEnded observables mark the start and end of the show. The chest callback for wheel
 * rewards is optional.
 */
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming.Chests;
using DrasaRa.Bathyscapher.Model.Gaming.LuckyWheel;
using System;
using System.Collections;

namespace DrasaRa.Bathyscapher.Model.Gaming
{
    public interface IGamingManager
    {
        IGamingState State { get; }

        IObservable<Null> OnRecalculated { get; }

        IObservable<TeleportData> OnTeleportShowStarted { get; }
        IObservable<Null> OnTeleportEnded { get; }

        bool TeleportIsActive { get; }
        bool TeleportWaiting { get; }
        bool TeleportIsShow { get; }

        void ApplyTeleport(TeleportData teleportData, Block successCallback = null);

        void SetTeleportEnded();

        IEnumerator TeleportTick(TeleportData teleport, Block successCallback);

        LuckyWheelReward CreateLuckyWheelReward(LuckyWheelReward.Base rewardBase);

        void ApplyLuckyWheelReward(LuckyWheelReward reward, Action<IChest> onChestReward = null);

        void OnPostInstallReported();
    }
}
