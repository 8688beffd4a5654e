namespace TorroLor.GameCore.Features.Alerts
{
    /// <summary>
    /// A negative alert with a single button; onClose runs when the button closes it.
    /// </summary>
    public class ErrorAlert : Alert
    {
        public ErrorAlert(string title, string text, string button, Block onClose = null)
            : base(AlertType.Negative, title, text)
        {
            AddButton(button, onClose);
        }
    }
}
