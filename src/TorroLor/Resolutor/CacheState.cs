/*
 * Cache states whose values are out of declaration order: Idle is 3 and InitializeFailed is -1.
 */
namespace TorroLor.Resolutor
{
    public enum CacheState
    {
        InitializeFailed = -1,
        NotInitiated = 0,
        Idle = 3,
        Initialising = 1,
        Initialized = 2
    }
}
