/*
 * Pointer contract that exposes a TutorialPointer through a read-only property.
 */
using DrasaRa.Bathyscapher.Presentation.UI.Tutorial;

namespace DrasaRa.Bathyscapher.ViewModel.UI.Pointer
{
	public interface IPointer
	{
		TutorialPointer TutorialPointer { get; }
	}
}
