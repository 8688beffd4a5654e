/*
 * Hands the tutorial pointer to whichever newly shown screen implements the pointer handler
 * interface, then asks that screen to check the pointer. On any other screen the pointer animation
 * is stopped and the stored handler is left as it was.
 */
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using DrasaRa.Bathyscapher.Presentation.UI.Tutorial;
using DrasaRa.Bathyscapher.ViewModel.UI.Pointer;
using UniRx;
using UnityEngine;
using Zenject;
using Screen = DrasaRa.Bathyscapher.Presentation.UI.Screens.Screen;

namespace DrasaRa.Bathyscapher.Presentation.UI.GameScene.Pointer
{
    [RequireComponent(typeof(RectTransform))]
    public class PointerPresenter : MonoBehaviour, IPointer
    {
        [SerializeField] private TutorialPointer tutorialPointer;
        TutorialPointer IPointer.TutorialPointer => tutorialPointer;

        private ScreenSystem system;
        private IPointerHandler handler;

        [Inject]
        private void Init(ScreenSystem system)
        {
            this.system = system;
        }

        private void Awake()
        {
            system.OnScreenChanged.Subscribe(OnScreenChanged).AddTo(this);
            tutorialPointer.gameObject.SetActive(false);
        }

        private void OnScreenChanged(Screen screen)
        {
            var showedHandler = screen as IPointerHandler;

            if (showedHandler == null)
            {
                tutorialPointer.StopAnimation(false);
                return;
            }

            // The old handler's reference is cleared first. CheckPointer runs after the new
            // binding, so the handler can use Pointer at once.
            if (handler != null)
                handler.Pointer = null;
            handler = showedHandler;
            handler.Pointer = this;
            handler.CheckPointer();
        }
    }
}
