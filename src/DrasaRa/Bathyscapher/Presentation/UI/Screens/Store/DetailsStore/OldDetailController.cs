/*
 * Child controller for details in the Old state; adds nothing to its base.
 */
namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.DetailsStore
{
	public class OldDetailController : BaseDetailController
	{
		
	}
}
