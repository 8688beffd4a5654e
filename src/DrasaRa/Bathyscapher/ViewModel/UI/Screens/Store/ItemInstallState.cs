/*
 * Install states of a store item; Undefined, value zero, is the default.
 */
namespace DrasaRa.Bathyscapher.ViewModel.UI.Screens.Store
{
	public enum ItemInstallState
	{
		Undefined = 0,
		Installed = 1,
		Showing = 2,
		Closing = 3,
	}
}
