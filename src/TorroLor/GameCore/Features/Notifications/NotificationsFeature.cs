/*
 * A first-in, first-out queue feeds the view. The showing flag lets only one notification be on
 * screen at a time, and the view's hidden callback clears the flag and pulls the next one.
 */
using System.Collections.Generic;

namespace TorroLor.GameCore.Features.Notifications
{
    /// <summary>
    /// Shows in-app notifications one after another in the injected view. Notifications that come
    /// before the view is injected wait for it.
    /// </summary>
    public sealed class NotificationsFeature : Feature
    {
        private readonly Queue<Notification> queue = new Queue<Notification>();
        private NotificationController controller;
        private bool showing;

        internal NotificationsFeature()
            : base((int)FeaturePriority.Notifications, "Notifications Feature")
        {
        }

        public void Inject(NotificationController controller)
        {
            this.controller = controller;
            // Notifications queued before the view existed start showing as soon as it arrives.
            ShowNext();
        }

        public void ShowNotification(Notification notification)
        {
            if (notification == null)
            {
                return;
            }
            queue.Enqueue(notification);
            ShowNext();
        }

        protected override void InitProcess(FeaturesInitData initData, Block onSuccess, FailBlock onFail)
        {
            Initialized();
            DelegateUtils.SafeInvoke(onSuccess);
        }

        private void ShowNext()
        {
            // Does nothing while one is shown, when there is no view yet, or when nothing waits.
            // Each later ShowNotification call or hidden callback tries again.
            if (showing || controller == null || queue.Count == 0)
            {
                return;
            }
            // Set before Show, so a notification queued during the display waits instead of
            // starting a second routine.
            showing = true;
            controller.Show(queue.Dequeue(), () =>
            {
                showing = false;
                ShowNext();
            });
        }
    }
}
