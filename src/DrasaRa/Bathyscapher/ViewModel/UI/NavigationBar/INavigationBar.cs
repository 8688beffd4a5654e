
/*
 * Navigation bar whose type, visibility and hold state can all be set.
 */
namespace DrasaRa.Bathyscapher.ViewModel.UI.NavigationBar
{
	public interface INavigationBar
	{
		NavigationBarType BarType { get; set; }
		bool Visible { get; set; }
		bool HoldEnabled { get; set; }
	}
}
