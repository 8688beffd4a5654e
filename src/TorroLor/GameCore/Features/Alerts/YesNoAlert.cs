namespace TorroLor.GameCore.Features.Alerts
{
    /// <summary>
    /// An alert with a yes button first and a no button second.
    /// </summary>
    public class YesNoAlert : Alert
    {
        public YesNoAlert(AlertType type, string header, string message, string yes, string no, Block onYes, Block onNo)
            : base(type, header, message)
        {
            AddButton(yes, onYes);
            AddButton(no, onNo);
        }
    }
}
