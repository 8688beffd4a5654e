/*
 * Channels that a local notification can be posted to.
 */
namespace DrasaRa.Bathyscapher.Model.LocalNotification
{
	public enum NotificationChannel
	{
		Default,
		Important
	}
}
