
/*
 * Bar button kinds, plus a handler that holds a bar, supplies a type and a hold flag, and accepts
 * close requests.
 */
namespace DrasaRa.Bathyscapher.ViewModel.UI.NavigationBar
{
	public enum NavigationBarType
	{
		Close,
		LeftArrow,
		TopArrow,
		RightArrow,
		BottomArrow
	}

	public interface INavigationBarHandler
	{
		INavigationBar NavigationBar { get; set; }
	    NavigationBarType NavBarType { get; }
		bool HoldEnabled { get; }
		void NavigationBarCloseRequest();
    }
}
