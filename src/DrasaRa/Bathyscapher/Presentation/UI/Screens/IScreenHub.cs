/*
 * Resolves a Screen for a ScreenType using a Zenject DiContainer.
 */
using DrasaRa.Bathyscapher.ViewModel.UI.Screens;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens
{
	public interface IScreenHub
	{
		Screen GetScreenByType(DiContainer container, ScreenType type);
	}
}
