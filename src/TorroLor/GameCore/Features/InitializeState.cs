/*
 * Three initialization stages, numbered 0 to 2.
 */
namespace TorroLor.GameCore.Features
{
    public enum InitializeState
    {
        NotInitialized = 0,
        Initializing = 1,
        Initialized = 2
    }
}
