/*
 * Drives a foldable audio-mode selector. Pressing the pointer unfolds it: the pointer slides to
 * its unfolded spot, the label fades in, and the three mode buttons become clickable while the
 * pointer itself is locked. Update counts unfoldTimer down and folds everything back when it runs
 * out. Picking a mode resets that timer, recolors the buttons, rotates the pointer border, swaps
 * the icon, and writes the matching audio state to PropertiesManager. soundButtons,
 * pointerRotations and pointerIconSprites are parallel arrays indexed by selectedIndex.
 */
namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Landing
{
    using DrasaRa.Bathyscapher.Audio;
    using DrasaRa.Bathyscapher.Model.Core;
    using DrasaRa.Bathyscapher.Model.Properties;
    using DrasaRa.Common;

    using UniRx;

    using UnityEngine;
    using UnityEngine.UI;

    using Zenject;

    public class AudioControllerButton : MonoBehaviour
    {
        [SerializeField]
        private RectTransform pointer;

        [SerializeField]
        private Image pointerIconImage;

        [SerializeField]
        private Image pointerBorderImage;

        [SerializeField]
        private string foldedPBorderSpriteName;

        [SerializeField]
        private string unfoldedPBorderSpriteName;

        [SerializeField]
        private RectTransform pFoldedPos;

        [SerializeField]
        private RectTransform pUnfoldedPos;

        [SerializeField]
        private Vector3 defaultPointerRotation;

        [SerializeField]
        private CanvasGroup textCanvas;

        [SerializeField]
        private Button allEnabledButton;

        [SerializeField]
        private Vector3 allEnabledPointerRotation;

        [SerializeField]
        private string allEnabledSpriteName;

        [SerializeField]
        private Button soundEnabledButton;

        [SerializeField]
        private Vector3 soundEnabledPointerRotation;

        [SerializeField]
        private string soundEnabledSpriteName;

        [SerializeField]
        private Button mutedButton;

        [SerializeField]
        private Vector3 mutedPointerRotation;

        [SerializeField]
        private string mutedSpriteName;

        /// <summary>
        /// Parallel arrays filled in Awake and SetupSprites. Index 0, 1 and 2 mean all enabled,
        /// sound only and muted, and selectedIndex is valid for all three.
        /// </summary>
        private Button[] soundButtons;
        private Vector3[] pointerRotations;
        private Sprite[] pointerIconSprites;
        private Sprite foldedPBorderSprite;
        private Sprite unfoldedPBorderSprite;

        /// <summary>
        /// Seconds the selector stays open after the last pointer press or mode pick before
        /// CheckFolding folds it back.
        /// </summary>
        [SerializeField]
        private float unfoldedTime = 5f;

        [SerializeField]
        private Color selectedColor = Color.white;

        [SerializeField]
        private Color unselectedColor = ColorUtils.FromHex(0xffffff4c);

        private Button pointerButton;

        private bool folded = true;
        private int selectedIndex;

        private CompositeDisposable subscription = new CompositeDisposable();

        private bool initPositionSetupped;
        private float unfoldTimer;
        /// <summary>
        /// Last mode written to PropertiesManager. It defaults to AllEnabled, so picking all
        /// enabled on a fresh instance writes nothing.
        /// </summary>
        private Mode mode;

        private PropertiesManager propertiesManager;
        private SoundManager soundManager;

        [Inject]
        private void Inject(GameController gameController, SoundManager soundManager)
        {
            this.propertiesManager = gameController.PropertiesManager;
            this.soundManager = soundManager;
        }

        private void Awake()
        {
            this.pointerButton = this.pointer.GetComponent<Button>();

            this.pointerButton.OnClickAsObservable().Subscribe(this.PointerClick).AddTo(this.subscription);

            this.soundButtons = new Button[] { this.allEnabledButton, this.soundEnabledButton, this.mutedButton };
            this.pointerRotations = new Vector3[]
            {
                this.allEnabledPointerRotation, 
                this.soundEnabledPointerRotation,
                this.mutedPointerRotation
            };

            for (int i = 0; i < this.soundButtons.Length; i++)
            {
                // Copies the button into a per-iteration local so each lambda captures its own
                // button, not the shared loop variable i.
                var button = this.soundButtons[i];
                this.soundButtons[i].OnClickAsObservable().Select(_ => button).Subscribe(this.OnModeSelected);
            }
        }

        private void Start()
        {
            // Sprites come from the shared "game" atlas. If it is null, SetupSprites returns
            // early, the icon sprites stay null and SetIconByIndex does nothing.
            this.SetupSprites(TorroLor.GameCore.Graphic.UICache.Instance.TakeAtlas("game"));
            this.pointer.localPosition = this.pFoldedPos.localPosition;
            this.SetSoundButtonsInteractable(false);
            this.textCanvas.alpha = 0f;

            // Restores the saved audio state through the same path as a click, so colors, rotation
            // and icon start in sync. Any other state falls back to all enabled.
            switch (this.propertiesManager.CurrentAudioState)
            {
                case PropertiesManager.AudioState.AllEnabled:
                    this.OnModeSelected(this.allEnabledButton);
                    break;
                case PropertiesManager.AudioState.SoundOnly:
                    this.OnModeSelected(this.soundEnabledButton);
                    break;
                case PropertiesManager.AudioState.Mute:
                    this.OnModeSelected(this.mutedButton);
                    break;
                default:
                    this.OnModeSelected(this.allEnabledButton);
                    break;
            }
        }

        private void OnDestroy()
        {
            subscription.SafeUnsubscribe();
        }

        /// <summary>
        /// Resolves every sprite name from the atlas and applies the border sprite for the current
        /// fold state. It then sets the icon for selectedIndex.
        /// </summary>
        private void SetupSprites(TorroLor.Resolutor.Atlas atlas)
        {
            if (atlas == null)
            {
                return;
            }
            this.pointerIconSprites = new Sprite[]
            {
                atlas[this.allEnabledSpriteName],
                atlas[this.soundEnabledSpriteName],
                atlas[this.mutedSpriteName]
            };
            this.foldedPBorderSprite = atlas[this.foldedPBorderSpriteName];
            this.unfoldedPBorderSprite = atlas[this.unfoldedPBorderSpriteName];

            if (this.folded)
            {
                this.pointerBorderImage.sprite = this.foldedPBorderSprite;
            }
            else
            {
                this.pointerBorderImage.sprite = this.unfoldedPBorderSprite;
            }

            this.SetIconByIndex();
        }

        private void Update()
        {
            this.CheckInitPosition();
            this.CheckFolding();
        }

        private void CheckInitPosition()
        {
            if (this.initPositionSetupped)
            {
                return;
            }

            // Runs only once, on the first Update, and snaps the pointer to the folded spot again
            // after Start has already placed it there.
            this.initPositionSetupped = true;
            this.pointer.localPosition = this.pFoldedPos.localPosition;
        }

        /// <summary>
        /// Counts down only while unfolded. For example, with unfoldedTime 5 the selector folds on
        /// the first frame where the summed deltaTime since the last reset reaches 5 seconds.
        /// </summary>
        private void CheckFolding()
        {
            if (this.folded)
            {
                return;
            }

            this.unfoldTimer -= Time.deltaTime;

            if (this.unfoldTimer > 0f)
            {
                return;
            }

            // Folding mirrors PointerClick: the pointer becomes clickable again, the mode buttons
            // are locked, and the pointer and label tween back over 0.2 s.
            this.pointerButton.interactable = true;
            this.SetSoundButtonsInteractable(false);

            this.folded = true;
            LeanTween.cancel(this.pointer.gameObject);
            LeanTween.cancel(this.textCanvas.gameObject);
            LeanTween.moveLocal(this.pointer.gameObject, this.pFoldedPos.localPosition, 0.2f).setEaseInOutQuad();
            LeanTween.alphaCanvas(this.textCanvas, 0f, 0.2f);
            this.pointerBorderImage.sprite = this.foldedPBorderSprite;
        }

        private void PointerClick(UniRx.Unit unit)
        {
            this.soundManager.Play(TypesOfSound.Tap);
            // While the selector is open, the pointer is locked, so only a mode pick or the timer
            // can change its state.
            this.pointerButton.interactable = false;
            this.SetSoundButtonsInteractable(true);

            this.folded = false;
            this.unfoldTimer = this.unfoldedTime;
            // Resetting the border rotation first makes ShowToSelectedIndex visibly rotate it from
            // the default pose to the selected mode's angle.
            this.pointerBorderImage.transform.localRotation = Quaternion.Euler(this.defaultPointerRotation);
            this.pointerBorderImage.sprite = this.unfoldedPBorderSprite;

            LeanTween.cancel(this.pointer.gameObject);
            LeanTween.cancel(this.textCanvas.gameObject);
            LeanTween.moveLocal(this.pointer.gameObject, this.pUnfoldedPos.localPosition, 0.2f).setEaseInOutQuad();
            LeanTween.alphaCanvas(this.textCanvas, 1f, 0.2f);

            this.ShowToSelectedIndex();
        }

        private void OnModeSelected(Button button)
        {
            // Stays 0, meaning all enabled, if the button is not one of the three.
            int selIndex = 0;
            for (int i = 0; i < this.soundButtons.Length; i++)
            {
                if (this.soundButtons[i] != button)
                {
                    continue;
                }
                selIndex = i;
                break;
            }

            this.selectedIndex = selIndex;
            // Each pick keeps the selector open for another unfoldedTime seconds.
            this.unfoldTimer = this.unfoldedTime;
            this.ShowToSelectedIndex();

            // The audio state is written only when the mode changes, so picking the current mode
            // again leaves PropertiesManager alone.
            if (button == this.allEnabledButton && mode != Mode.AllEnabled)
            {
                this.mode = Mode.AllEnabled;
                this.propertiesManager.CurrentAudioState = PropertiesManager.AudioState.AllEnabled;
            }
            else if (button == this.soundEnabledButton && this.mode != Mode.SoundEnabled)
            {
                this.mode = Mode.SoundEnabled;
                this.propertiesManager.CurrentAudioState = PropertiesManager.AudioState.SoundOnly;
            }
            else if (button == this.mutedButton && this.mode != Mode.Mute)
            {
                this.mode = Mode.Mute;
                this.propertiesManager.CurrentAudioState = PropertiesManager.AudioState.Mute;
            }

            // Plays on every call, including the one from Start that restores the saved state.
            this.soundManager.Play(TypesOfSound.Tap);
        }

        private void ShowToSelectedIndex()
        {
            for (int i = 0; i < this.soundButtons.Length; i++)
            {
                bool selected = i == this.selectedIndex;
                Color col = selected ? this.selectedColor : this.unselectedColor;
                // Cancels the earlier color tween on each button's graphic before starting a new
                // 0.2 s one, so a quick second pick does not leave an older tween running.
                LeanTween.cancel(this.soundButtons[i].targetGraphic.gameObject);
                this.soundButtons[i].targetGraphic.rectTransform.LeanColorText(col, 0.2f);

                if (selected)
                {
                    this.pointerBorderImage.gameObject.LeanRotateLocal(this.pointerRotations[i], 0.2f);
                }
            }

            this.SetIconByIndex();
        }

        private void SetIconByIndex()
        {
            // Null until SetupSprites runs with a non-null atlas.
            if (this.pointerIconSprites == null)
            {
                return;
            }

            this.pointerIconImage.sprite = this.pointerIconSprites[this.selectedIndex];
        }

        private void SetSoundButtonsInteractable(bool interactable)
        {
            for (int i = 0; i < this.soundButtons.Length; i++)
            {
                this.soundButtons[i].interactable = interactable;
            }
        }

        private enum Mode
        {
            AllEnabled,
            SoundEnabled,
            Mute
        }
    }
}
