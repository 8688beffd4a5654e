/*
 * Exception type with the usual message and inner-exception constructors. It is marked
 * Serializable and has the protected SerializationInfo constructor, so it can pass through runtime
 * serialization.
 */
using System;
using System.Runtime.Serialization;

namespace TorroLor.Chronometer
{
    [Serializable]
    // ReSharper disable once InconsistentNaming
    public class GameSpeedHackedException : Exception
    {
        public GameSpeedHackedException() { }
        public GameSpeedHackedException(string message) : base(message) { }
        public GameSpeedHackedException(string message, Exception inner) : base(message, inner) { }
        protected GameSpeedHackedException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }
}
