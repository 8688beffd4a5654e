/*
 * Drives a button with a wobbling icon. Start places the button at x = 0 with its pivot on the
 * right edge. It then either shows the button or deactivates the object, depending on CanShow, and
 * the same check runs again when the app resumes. Show runs only once, guarded by showed: it
 * starts RotationLoop and tweens the button to x = 0 with an overshooting ease. RotationLoop
 * builds a rotation sequence that calls RotationLoop again at its end. OnDestroy sets the
 * destroyed flag that ends this chain, resets the sequence and cancels the tweens on both objects.
 */
using TorroLor;
using DrasaRa.Bathyscapher.Audio;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using DrasaRa.Bathyscapher.ViewModel;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI
{
    public class IOSPushNotificationsController : MonoBehaviour
    {
        #region Fields
        [SerializeField]
        private Button button;
        [SerializeField]
        private GameObject icon;
        [SerializeField]
        private float delay = 1f;
        [SerializeField]
        private float speedAnimation = 0.2f;

        private TutorialManager tutorialManager;
        private ScreenSystem screenSystem;
        private Journey journey;
        private SoundManager soundManager;

        private long kmActivation;
        private bool showed;
        private bool destroyed;

        private LTSeq seq;
        #endregion Fields

        private RectTransform buttonRectTransform;
        #region Properties
        /// <summary>
        /// Resolved lazily from button on first access, then cached.
        /// </summary>
        public RectTransform ButtonRectTransform
        {
            get
            {
                return buttonRectTransform ?? (buttonRectTransform = button.GetComponent<RectTransform>());
            }
        }

        private bool CanShow
        {
            get
            {
                return false;
            }
        }
        #endregion Properties

        #region Public Methods
        [Inject]
        private void Inject(TutorialManager tutorialManager, ScreenSystem screenSystem, GameConfiguration gameConfiguration, IGamingManager gamingManager, SoundManager soundManager)
        {
            this.tutorialManager = tutorialManager;
            this.screenSystem = screenSystem;
            journey = gamingManager.State.Journey;
            this.soundManager = soundManager;
            kmActivation = gameConfiguration.data.IOSPushNotificationsKm;
        }

        private void Awake()
        {
            Destroy(gameObject);
        }

        private void Start()
        {

            ButtonRectTransform.anchoredPosition = new Vector2(0f, ButtonRectTransform.anchoredPosition.y);
            ButtonRectTransform.pivot = new Vector2(1f, ButtonRectTransform.pivot.y);

            if (CanShow)
            {
                Show();
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        private void OnApplicationPause(bool paused)
        {
            // Only resuming is handled; pausing leaves the object as it is.
            if (paused) return;
            
            if (!CanShow)
            {
                gameObject.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            // Set first, so a RotationLoop callback that fires during teardown does not build a
            // new sequence.
            destroyed = true;
            if (seq != null)
            {
                seq.reset();
            }

            LeanTween.cancel(gameObject);
            LeanTween.cancel(icon);
        }
        #endregion Public Methods        

        #region Private Methods
        /// <summary>
        /// Because of showed, repeated calls start only one rotation loop and one button tween.
        /// </summary>
        private void Show()
        {
            if (showed) return;

            showed = true;

            RotationLoop();

            // setEaseOutBack briefly overshoots the target before settling on it.
            LeanTween.moveAnchoredX(ButtonRectTransform, 0f, 0.3f).setEaseOutBack(); 
        }

        private void OnKilometersChanged(PLong km)
        {
            if (CanShow)
            {
                Show();
                gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// The icon tilts to 10°, swings to -10° and returns to 0°. The first and last legs take
        /// half as long, so all three turn at the same angular speed: with speedAnimation 0.2 the
        /// legs take 0.1, 0.2 and 0.1 s. A pause of delay seconds follows before the next loop.
        /// </summary>
        private void RotationLoop()
        {
            if (destroyed) return;
            // The previous sequence is reset before a new one is created, so only one loop stays
            // active.
            if (seq != null)
            {
                seq.reset();
            }

            seq = LeanTween.sequence(true);
            seq.append(LeanTween.rotateZ(icon, 10f, speedAnimation / 2f).setEaseInOutQuad());
            seq.append(LeanTween.rotateZ(icon, -10f, speedAnimation).setEaseInOutQuad());
            seq.append(LeanTween.rotateZ(icon, 0f, speedAnimation / 2f).setEaseInOutQuad());
            seq.append(delay);
            seq.append(() =>
            {
                RotationLoop();
                seq = null;
            });
        }

        private void ButtonOnClick()
        {
            // Plays the tap sound before opening the push-notifications screen.
            soundManager.Play(TypesOfSound.Tap);
            screenSystem.ShowIOSPushNotifications();
        } 
        #endregion Private Methods
    }
}
