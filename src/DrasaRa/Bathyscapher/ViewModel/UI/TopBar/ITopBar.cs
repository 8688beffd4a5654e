/*
 * Top bar contract whose visibility can be read and set.
 */
namespace DrasaRa.Bathyscapher.ViewModel.UI.TopBar
{
	public interface ITopBar
	{
		bool Visible { get; set; }
	}
}
