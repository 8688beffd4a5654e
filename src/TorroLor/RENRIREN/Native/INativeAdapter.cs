namespace TorroLor.RENRIREN.Native
{
    /// <summary>
    /// The device values RENRIREN reads from the platform.
    /// </summary>
    internal interface INativeAdapter
    {
        string DeviceId { get; }

        string DeviceOSVersion { get; }

        string PendingQuery { get; }

        string CurrentLocale { get; }

        string AdvertisingIdentifier { get; }

        string FacebookExtInfo { get; }
    }
}
