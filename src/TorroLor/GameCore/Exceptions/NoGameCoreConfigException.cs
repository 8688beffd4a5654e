using System;

namespace TorroLor.GameCore.Exceptions
{
    /// <summary>
    /// Thrown when the framework is started without its GCConfig asset.
    /// </summary>
    public class NoGameCoreConfigException : Exception
    {
        public NoGameCoreConfigException(string message) : base(message)
        {
        }
    }
}
