/*
 * Screen queue kinds; QueueAmount, value 3, counts the three queues before it.
 */
namespace DrasaRa.Bathyscapher.Presentation.UI.Screens
{
	public enum QueueType
	{
		Standart,
		Extra,
		Shop,
		QueueAmount
    }
}
