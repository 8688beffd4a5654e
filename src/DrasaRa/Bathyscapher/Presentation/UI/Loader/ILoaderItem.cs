/*
 * Loader item that can be shown and hidden.
 */
namespace DrasaRa.Bathyscapher.Presentation.UI.Loader
{
	public interface ILoaderItem
	{
		void Show();
		void Hide();
	}
}
