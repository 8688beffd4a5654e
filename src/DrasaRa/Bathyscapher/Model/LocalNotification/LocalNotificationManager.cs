/*
 * Talks to a notification processor object on the Android side, fetched from the current Unity
 * activity through AndroidJavaObject calls. Construction obtains the processor and cancels
 * anything already scheduled. When the app pauses, the game controller's predicted future events
 * are scheduled as local notifications; when it resumes, they are all cancelled again.
 */
using System.Collections.Generic;
using UnityEngine;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Core;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using DrasaRa.Common;

namespace DrasaRa.Bathyscapher.Model.LocalNotification
{
    public class LocalNotificationManager
    {
        #region Fields

        /// <summary>
        /// Java-side handle that every other method calls into, so internalInit must assign it
        /// before anything else runs.
        /// </summary>
        private AndroidJavaObject notificationProcessor;
        private GameController gameController;

        #endregion

        #region Methods

        public LocalNotificationManager(GameController gameController)

        {
            this.gameController = gameController;

            // Must come before CancelAllLocalNotifications, which calls through
            // notificationProcessor.
            internalInit();
            CancelAllLocalNotifications();
        }

        private void internalInit()
        {
            // Reads UnityPlayer.currentActivity, asks it for the processor, then disposes the two
            // temporary Java references. Only the processor reference is kept.
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

            notificationProcessor = activity.Call<AndroidJavaObject>("getLocalNotificationProcessor");

            activity.Dispose();
            unityPlayer.Dispose();
        }

        private bool internalAreNotificationsEnabled()
        {
            return notificationProcessor.Call<bool>("areNotificationsEnabled");
        }

        /// <summary>
        /// Each event sends its localized action and body text, its id and its delta to the Java
        /// side. The channel field is not passed. A null list does nothing.
        /// </summary>
        private void ScheduleLocalNotification(List<GameNotificationEvent> events)
        {
            if (events == null)
                return;

            foreach (var ev in events)
            {
                notificationProcessor.Call(
                    "addLocalNotification"
                    , LocalizationUtils.Instance.GetString(ev.actionKey)
                    , LocalizationUtils.Instance.GetString(ev.bodyKey)
                    , ev.id
                    , ev.delta);
            }
        }

        private void CancelAllLocalNotifications()
        {
            notificationProcessor.Call("cancelAllLocalNotifications");
        }

        #endregion

        #region Public API

        public void OnPause(bool paused)
        {
            // Because of the null-conditional call, a null gameController yields a null list, and
            // nothing gets scheduled.
            if (paused)
                ScheduleLocalNotification(gameController?.CalculateFutureEvents());
            else
                CancelAllLocalNotifications();
        }

        public bool AreNotificationsEnabled()
        {
            return internalAreNotificationsEnabled();
        }

        #endregion
    }

    /// <summary>
    /// Immutable description of one future notification, made by the game controller and consumed
    /// by ScheduleLocalNotification.
    /// </summary>
    public class GameNotificationEvent
    {
        public readonly int id;
        public readonly NotificationChannel channel;
        public readonly string actionKey;
        public readonly string bodyKey;
        public readonly long delta;

        public GameNotificationEvent(int id, NotificationChannel channel, string actionKey, string bodyKey, long delta)
        {
            this.id = id;
            this.channel = channel;
            this.actionKey = actionKey;
            this.bodyKey = bodyKey;
            this.delta = delta;
        }
    }
}
