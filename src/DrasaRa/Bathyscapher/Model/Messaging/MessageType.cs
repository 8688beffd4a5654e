/*
 * Tone of a message: neutral, positive or negative.
 */
namespace DrasaRa.Bathyscapher.Model.Messaging
{
	public enum MessageType
	{
		Neutral,
		Positive,
		Negative
	}
}
