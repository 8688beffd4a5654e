using System.Collections.Generic;

namespace TorroLor.GameCore.Features.Alerts
{
    /// <summary>
    /// A modal message with a header, a text and one or more buttons. Any button closes the alert
    /// and then runs its callback.
    /// </summary>
    public abstract class Alert
    {
        private readonly List<KeyValuePair<string, Block>> buttons = new List<KeyValuePair<string, Block>>();

        protected Alert(AlertType type, string header, string message)
        {
            Type = type;
            Header = header;
            Message = message;
        }

        public AlertType Type { get; }
        public string Header { get; }
        public string Message { get; }

        internal IList<KeyValuePair<string, Block>> Buttons => buttons;

        /// <summary>
        /// Buttons are shown in the order they are added.
        /// </summary>
        protected void AddButton(string text, Block onClick)
        {
            buttons.Add(new KeyValuePair<string, Block>(text, onClick));
        }
    }
}
