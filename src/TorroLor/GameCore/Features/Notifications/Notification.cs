namespace TorroLor.GameCore.Features.Notifications
{
    /// <summary>
    /// A short in-app message shown for a moment at the top of the screen.
    /// </summary>
    public class Notification
    {
        public Notification(NotificationType type, string text)
        {
            Type = type;
            Text = text;
        }

        public NotificationType Type { get; }
        public string Text { get; }
    }
}
