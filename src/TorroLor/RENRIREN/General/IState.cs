using TorroLor.RENRIREN.Native;

namespace TorroLor.RENRIREN.General
{
    /// <summary>
    /// Read-only view of the general state that the public RENRIREN calls and the modules use.
    /// </summary>
    internal interface IState
    {
        string ApiKey { get; }

        string CurrentLocale { get; }

        bool NeedForceUpdate { get; }

        bool RatingEnabled { get; }

        bool IsProduction { get; }

        bool UseLocalFiles { get; }

        long DayXTimestamp { get; }

        Configuration Configuration { get; }

        INativeAdapter NativeDataAdapter { get; }
    }
}
