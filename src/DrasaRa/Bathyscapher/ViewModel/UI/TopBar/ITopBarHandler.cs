/*
 * Handler holding a settable top bar in a property named ITopBar.
 */
namespace DrasaRa.Bathyscapher.ViewModel.UI.TopBar
{
	public interface ITopBarHandler
	{
		ITopBar ITopBar { get; set; }
	}
}
