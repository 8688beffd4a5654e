/*
 * Handler that is assigned a pointer and can be asked to check it.
 */
namespace DrasaRa.Bathyscapher.ViewModel.UI.Pointer
{
    public interface IPointerHandler
	{
		IPointer Pointer { get; set; }
		void CheckPointer();
	}
}
