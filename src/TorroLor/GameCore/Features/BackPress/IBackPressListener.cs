/*
 * Listener called on a back press, which answers with a bool.
 */
namespace TorroLor.GameCore.Features.BackPress
{
    public interface IBackPressListener
    {
        bool OnBackPress();
    }
}
