
/*
 * Right bar with settable visibility, and a handler that holds a settable bar.
 */
namespace DrasaRa.Bathyscapher.ViewModel.UI.RightBar
{
	public interface IRightBar
	{
		bool Visible { get; set; }
	}

	public interface IRightBarHandler
	{
		IRightBar RightBar { get; set; }
	}
}
