/*
 * Supplies the integer priority that every app event listener carries.
 */
namespace TorroLor.GameCore
{
    public interface IAppEventPriority
    {
        int Priority { get; }
    }
}
