
namespace DrasaRa.Bathyscapher.ViewModel.UI.RightBar
{
	public interface IRightBar
	{
		bool Visible { get; set; }
	}

	public interface IRightBarHandler
	{
		/// <summary>
		/// Named ITopBar but typed IRightBar; implementers must use this exact name.
		/// </summary>
		IRightBar ITopBar { get; set; }
	}
}
