/*
 * Keeps this object active only while no screen is open and no teleport is being shown. It
 * re-evaluates that condition on every screen or teleport event, and once at Awake so the starting
 * state is right.
 */
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using DrasaRa.Bathyscapher.Model.Gaming;
using UniRx;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.GameScene
{
    public class EventTrayRootController : UnityEngine.MonoBehaviour
    {
        private ScreenSystem system;
        private IGamingManager gamingManager;

        [Inject]
        private void Init(ScreenSystem system, IGamingManager gamingManager)
        {
            this.system = system;
            this.gamingManager = gamingManager;
        }

        private void Awake()
        {
            // AddTo(this) ties each subscription to this component, so they end when it is
            // destroyed.
            system.OnScreenOnTop.Subscribe(_ => CheckShow()).AddTo(this);
            system.OnAllScreenClosed.Subscribe(_ => CheckShow()).AddTo(this);

            gamingManager.OnTeleportShowStarted.Subscribe(_ => CheckShow()).AddTo(this);
            gamingManager.OnTeleportEnded.Subscribe(_ => CheckShow()).AddTo(this);

            CheckShow();
        }

        private void CheckShow()
        {
            gameObject.SetActive(!system.IsHasAnyScreen && !gamingManager.TeleportIsShow);
        }
    }
}
