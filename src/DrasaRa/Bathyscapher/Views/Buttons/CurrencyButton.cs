/*
 * Extends Unity's Button to show a price and a message, with separate sprites and colors for an
 * active and a greyed-out look. The sprites are looked up by name in the "game" atlas at Start.
 * UpdateView chooses the disabled set when the button is grey, in the Disabled selection state, or
 * not interactable. Otherwise it uses the normal set, with the message color chosen by IsPositive.
 * UpdateView runs on Start, on OnEnable, on every selection-state transition, and when IsGray or
 * IsPositive changes. Setting Amount writes the formatted price into the text. Pressable, IsGray
 * and IsPositive publish state-change events, and Amount publishes amount-change events, for
 * outside listeners.
 */
using System;
using TorroLor;
using TorroLor.GameCore.Graphic;
using TorroLor.Resolutor;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using DrasaRa.Bathyscapher.Model;
using DrasaRa.Bathyscapher.Resources;
using DrasaRa.Bathyscapher.Presentation.UI;
using DrasaRa.Bathyscapher.ViewModel.Amounts;

namespace DrasaRa.Bathyscapher.Views.Buttons
{
    public class CurrencyButton : Button
    {
        [SerializeField]
        private AtlasTag atlasTag;

        [SerializeField]
        private Image background;

        /// <summary>
        /// Each of these pairs of names is resolved against the atlas in SetupSprites.
        /// </summary>
        [SerializeField]
        private string backgroundName, backgroundNameDisabled;

        [SerializeField]
        private Image icon;

        [SerializeField]
        private string iconName, iconNameDisabled;

        [SerializeField]
        private Text priceText;

        [SerializeField]
        private Text messageText;

        [SerializeField]
        private Color priceColor = Color.black;

        [SerializeField]
        private Color priceColorDisabled = Color.black;

        /// <summary>
        /// FormerlySerializedAs keeps assets saved with the old field name mapped onto this field.
        /// </summary>
        [FormerlySerializedAs("messageColor")]
        [SerializeField]
        private Color messageColorPositive = Color.black;

        [SerializeField]
        private Color messageColorNegative = Color.white;

        [SerializeField]
        private Color messageColorDisabled = Color.black;


        /// <summary>
        /// These stay null until Start loads the atlas. OnEnable runs before Start on first
        /// activation, which is why Start calls UpdateView again afterwards.
        /// </summary>
        private Sprite backgroundSprite, backgroundSpriteDisabled;
        private Sprite iconSprite, iconSpriteDisabled;

        private Subject<CurrencyAmount> onAmountChange = new Subject<CurrencyAmount>();
        /// <summary>
        /// Emits null as a bare signal; subscribers re-read the button's properties.
        /// </summary>
        private Subject<Null> onStateChange = new Subject<Null>();

        /// <summary>
        /// Lazily caches GetComponent, and returns null when the component is absent.
        /// </summary>
        private HardCurrencyButtonAnimation HardCurrencyButtonAnimation
        {
            get
            {
                return hardCurrencyButtonAnimation ?? (hardCurrencyButtonAnimation = GetComponent<HardCurrencyButtonAnimation>());
            }
        }
        public ButtonClickAnimation ClickAnimation
        {
            get
            {
                return clickAnimation ?? (clickAnimation = GetComponent<ButtonClickAnimation>());
            }
        }

        private bool isPositive = true;

        private CurrencyAmount amount;

        private ButtonClickAnimation clickAnimation;
        private HardCurrencyButtonAnimation hardCurrencyButtonAnimation;

        private bool isGray;

        public IObservable<CurrencyAmount> OnAmountChange
        {
            get
            {
                return onAmountChange;
            }
        }

        public IObservable<Null> OnStateChange
        {
            get
            {
                return onStateChange;
            }
        }

        public Image Background
        {
            get
            {
                return background;
            }
        }

        /// <summary>
        /// The getter always reads the Button's own interactable. When the click animation is
        /// active, the setter changes the animation's Interactable instead, so the two can differ.
        /// Setting interactable on a Selectable refreshes its state transition, which reaches
        /// DoStateTransition here.
        /// </summary>
        public bool Pressable
        {
            get
            {
                return interactable;
            }
            set
            {
                if (ClickAnimation.IsAvtive)
                {
                    ClickAnimation.Interactable = value;
                    onStateChange.OnNext(null);
                }
                else
                {
                    interactable = value;
                    onStateChange.OnNext(null);
                }
            }
        }

        /// <summary>
        /// A repeated value returns early, so listeners see no event. Otherwise the event fires
        /// before the redraw.
        /// </summary>
        public bool IsGray
        {
            get
            {
                return isGray;
            }
            set
            {
                if(value == isGray) {
                    return;
                }

                isGray = value;

                onStateChange.OnNext(null);
                UpdateView(currentSelectionState);
            }
        }

        public string Message
        {
            get
            {
                return messageText.text;
            }
            set
            {
                messageText.text = value;
            }
        }

        /// <summary>
        /// Only affects the message color while the button is not shown as disabled.
        /// </summary>
        public bool IsPositive
        {
            get
            {
                return isPositive;
            }
            set
            {
                if(value == isPositive) {
                    return;
                }

                isPositive = value;

                onStateChange.OnNext(null);
                UpdateView(currentSelectionState);
            }
        }

        /// <summary>
        /// Formats the text before storing the value, and fires no event when the value is
        /// unchanged.
        /// </summary>
        public CurrencyAmount Amount
        {
            get
            {
                return amount;
            }
            set
            {
                if(amount != value)
                {
                    priceText.text = AmountUtils.ToPrettyString(value, false);
                    amount = value;

                    onAmountChange.OnNext(value);
                }
            }
        }

        protected override void Start()
        {
            base.Start();

            // If the atlas lookup returns null, SetupSprites returns early and the sprites stay
            // null.
            SetupSprites(UICache.Instance.TakeAtlas("game"));

            UpdateView(currentSelectionState);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            UpdateView(currentSelectionState);
        }

        /// <summary>
        /// Runs after the base tint or sprite swap, so this view's sprites and colors win for every
        /// state change.
        /// </summary>
        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            base.DoStateTransition(state, instant);

            UpdateView(state);
        }

        private void SetupSprites(Atlas atlas)
        {
            if(atlas == null) {
                return;
            }

            backgroundSprite = atlas[backgroundName];
            backgroundSpriteDisabled = atlas[backgroundNameDisabled];

            iconSprite = atlas[iconName];
            iconSpriteDisabled = atlas[iconNameDisabled];
        }

        private void UpdateView(SelectionState selection)
        {
            Sprite backgroundSprite, iconSprite;
            Color priceColor, messageColor;

            // Any one of grey, disabled state or non-interactable selects the disabled look.
            if(isGray || selection == SelectionState.Disabled || !interactable)
            {
                backgroundSprite = backgroundSpriteDisabled;
                iconSprite = iconSpriteDisabled;
                priceColor = priceColorDisabled;
                messageColor = messageColorDisabled;
            }
            else
            {
                backgroundSprite = this.backgroundSprite;
                iconSprite = this.iconSprite;
                priceColor = this.priceColor;
                messageColor = IsPositive ? messageColorPositive : messageColorNegative;
            }

            // The null checks let a prefab omit any of the four visuals.
            if(background != null) {
                background.sprite = backgroundSprite;
            }

            if(icon != null) {
                icon.sprite = iconSprite;
            }

            if(priceText != null) {
                priceText.color = priceColor;
            }

            if(messageText != null) {
                messageText.color = messageColor;
            }
        }
    }
}
