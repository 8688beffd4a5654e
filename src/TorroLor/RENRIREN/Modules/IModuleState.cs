/*
 * Reports whether a module is currently active.
 */
namespace TorroLor.RENRIREN.Modules
{
    internal interface IModuleState
    {
        bool IsActive { get; }
    }
}
