using System;

namespace TorroLor.Chronometer
{
    public class ChronometerEventArgs : EventArgs
    {
        /// <summary>
        /// Тип события
        /// </summary>
        public readonly ChronometerEventType eventType;

        /// <summary>
        /// Сопроводительное сообщение: в основном, в результате ошибки (но не всегда)
        /// </summary>
        public readonly string message;

        /// <summary>
        /// A null message becomes the event type name, so message is never null.
        /// </summary>
        internal ChronometerEventArgs(ChronometerEventType eventType, string message = null)
        {
            this.eventType = eventType;
            this.message = message ?? eventType.ToString();
        }
    }
}
