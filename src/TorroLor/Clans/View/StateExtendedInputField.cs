/*
 * An input field that switches its background sprite, background colour and placeholder colour
 * among four looks: empty, filled, error and active. The look is chosen from the error flag, focus
 * and text, and re-evaluated on Start, on every selection transition and whenever IsOnError
 * changes. Nothing is applied until Start has taken the atlas. The last applied look is cached, so
 * an unchanged look does no work.
 */
namespace TorroLor.Clans.View
{
    using TorroLor.GameCore.Graphic;
    using TorroLor.Resolutor;
    using TorroLor.Utils;
    using UnityEngine;
    using UnityEngine.UI;

    internal sealed class StateExtendedInputField : InputField
    {
        [SerializeField]
        private Color emptyFieldColor = ColorUtils.FromHex(0xF9F9F9FF);

        [SerializeField]
        private string emptyFieldBgSpriteName;

        [SerializeField]
        private Color filledFieldColor = Color.white;

        [SerializeField]
        private string filledFieldBgSpriteName;

        [SerializeField]
        private Color errorFieldColor = Color.white;

        [SerializeField]
        private string errorFieldBgSpriteName;

        [SerializeField]
        private Color activeFieldColor = Color.white;

        [SerializeField]
        private string activeFieldBgSpriteName;

        [SerializeField]
        private Color emptyHintTextColor = ColorUtils.FromHex(0xACB6B3FF);

        [SerializeField]
        private Color filledHintTextColor = ColorUtils.FromHex(0xACB6B3FF);

        [SerializeField]
        private Color errorHintTextColor = ColorUtils.FromHex(0x8D2109FF);

        [SerializeField]
        private Color activeHintTextColor = ColorUtils.FromHex(0xACB6B3FF);

        /// <summary>
        /// Undefined is never chosen by UpdateVisualState, so the first evaluation always applies a
        /// look.
        /// </summary>
        private State currentState = State.undefined;

        private bool isOnError;
        private Atlas atlas;

        public StateExtendedInputField()
        {
        }

        public bool IsOnError
        {
            get
            {
                return this.isOnError;
            }

            // Re-evaluates only on a real change.
            set
            {
                if (this.isOnError == value)
                {
                    return;
                }

                this.isOnError = value;
                this.UpdateVisualState();
            }
        }

        protected override void Start()
        {
            // The atlas is taken here, so visual updates are skipped until Start has run.
            this.atlas = UICache.Instance.TakeAtlas("core");
            base.Start();

            this.UpdateVisualState();
        }

        protected override void DoStateTransition(
            Selectable.SelectionState state, bool instant)
        {
            // Focus changes come through selection transitions, so the look is re-checked after
            // the base class applies its own transition.
            base.DoStateTransition(state, instant);
            this.UpdateVisualState();
        }

        internal void UpdateVisualState()
        {
            if (this.atlas == null)
            {
                return;
            }

            // Priority is error, then focus, then empty text, then filled; a focused field with an
            // error shows the error look.
            State newState = State.empty;
            if (this.IsOnError)
            {
                newState = State.error;
            }
            else if (this.isFocused)
            {
                newState = State.active;
            }
            else if (string.IsNullOrEmpty(this.text))
            {
                newState = State.empty;
            }
            else
            {
                newState = State.filled;
            }

            if (this.currentState == newState)
            {
                return;
            }

            this.currentState = newState;
            switch (this.currentState)
            {
                case State.filled: this.SetFilledState(); break;
                case State.active: this.SetActiveState(); break;
                case State.empty: this.SetEmptyState(); break;
                case State.error: this.SetErrorState(); break;
            }
        }

        private void SetEmptyState()
        {
            this.SetState(
                this.emptyFieldBgSpriteName,
                this.emptyFieldColor,
                this.emptyHintTextColor);
        }

        private void SetFilledState()
        {
            this.SetState(
                this.filledFieldBgSpriteName,
                this.filledFieldColor,
                this.filledHintTextColor);
        }

        private void SetActiveState()
        {
            this.SetState(
                this.activeFieldBgSpriteName,
                this.activeFieldColor,
                this.activeHintTextColor);
        }

        private void SetErrorState()
        {
            this.SetState(
                this.errorFieldBgSpriteName,
                this.errorFieldColor,
                this.errorHintTextColor);
        }

        private void SetState(string bgName, Color bgColor, Color hintColor)
        {
            // Selectable.image is the target graphic as an Image, so a target graphic that is not
            // an Image leaves the field unchanged.
            Image img = this.image;
            if (img == null)
            {
                return;
            }

            if (this.atlas != null)
            {
                // The background sprite is looked up in the atlas by the configured name.
                img.sprite = this.atlas[bgName];
            }

            img.color = bgColor;
            this.placeholder.color = hintColor;
        }

        private enum State
        {
            /// <summary>
            /// Undefined is -1, outside the four looks that can be chosen.
            /// </summary>
            undefined = -1, empty, filled, error, active
        }
    }
}
