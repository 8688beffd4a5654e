using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Views.Elements
{
    /// <summary>
    /// The ship's wheel button of the storm panel. In warning it shows its warning mark and tints
    /// its icon; setting the same state again does nothing.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class StormButton : MonoBehaviour
    {
        [SerializeField] private Image icon;
        [SerializeField] private GameObject warningMark;
        [SerializeField] private Color normalColor = Color.white;
        [SerializeField] private Color warningColor = new Color(1f, 0.25f, 0.25f);

        private Button button;
        private bool? warning;

        public Button Button => button ?? (button = GetComponent<Button>());

        public void SetWarning()
        {
            SetState(true);
        }

        public void SetNormal()
        {
            SetState(false);
        }

        private void SetState(bool value)
        {
            if (warning == value)
            {
                return;
            }

            warning = value;

            if (warningMark != null)
            {
                warningMark.SetActive(value);
            }

            if (icon != null)
            {
                icon.color = value ? warningColor : normalColor;
            }
        }
    }
}
