/*
 * Element that animates a transition when it is shown or hidden.
 */
namespace DrasaRa.Bathyscapher.Presentation.UI.Notification
{
	public interface ITransitionAnimatable
	{
		void Show();
		void Hide();
	}
}
