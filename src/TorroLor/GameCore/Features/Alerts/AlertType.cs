/*
 * Alert styles: positive, negative or destructive.
 */
namespace TorroLor.GameCore.Features.Alerts
{
    public enum AlertType
    {
        Positive,
        Negative,
        Destructive
    }
}
