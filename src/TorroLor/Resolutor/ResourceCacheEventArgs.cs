using System;

namespace TorroLor.Resolutor
{
    /// <summary>
    /// Args of ResourceCacheEventHandler; they carry nothing beyond the sender.
    /// </summary>
    public class ResourceCacheEventArgs : EventArgs
    {
    }
}
