/*
 * Gives access to the local player and whether it is validated. It also offers an observable that
 * emits on validation and an update call whose callbacks are optional.
 */
using TorroLor;
using TorroLor.GameServer;
using System;

namespace DrasaRa.Bathyscapher.Model.Core.Providing
{
    public interface IPlayerProvider
    {
        bool IsPlayerValidated { get; }
        LocalPlayer Player { get; }
        IObservable<Null> OnPlayerValidated { get; }

        void UpdatePlayer(Block onSuccess = null, FailBlock onFail = null);
    }
}
