/*
 * A Button that finds its label Text and click animation lazily on first use. Callers can set the
 * label text and interactability without checking that either exists.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Views.Buttons
{
    /// <summary>
    /// Button with a text label.
    /// </summary>
    public class TextButton : Button
    {
        [SerializeField]
        private Text labelText;

        private ButtonClickAnimation clickAnimation;

        private Text LabelText
        {
            get
            {
                // When no label is assigned, the first Text found among the children is cached. If
                // there is none, Label reads null and writes are dropped.
                return labelText ?? (labelText = GetComponentInChildren<Text>());
            }
        }

        public ButtonClickAnimation ClickAnimation
        {
            get
            {
                // Looked up on this object only, not on its children.
                return clickAnimation ?? (clickAnimation = GetComponent<ButtonClickAnimation>());
            }
        }

        public string Label
        {
            get
            {
                return LabelText != null ? LabelText.text : null;
            }
            set
            {
                if (LabelText != null)
                {
                    LabelText.text = value;
                }
            }
        }

        public bool Pressable
        {
            get
            {
                // Reads Button.interactable only, so a value handed to the running click animation
                // is not reflected here.
                return interactable;
            }
            set
            {
                // While the click animation runs, interactability goes to it instead of
                // Button.interactable, as on CurrencyButton.
                if (ClickAnimation != null && ClickAnimation.IsAvtive)
                {
                    ClickAnimation.Interactable = value;
                }
                else
                {
                    interactable = value;
                }
            }
        }
    }
}
