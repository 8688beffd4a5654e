/*
 * Notification styles: positive, warning or information.
 */
namespace TorroLor.GameCore.Features.Notifications
{
    public enum NotificationType
    {
        Positive,
        Warning,
        Information
    }
}
