using DrasaRa.Bathyscapher.ViewModel.Amounts;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Views.UI
{
    /// <summary>
    /// Text that counts to a new amount over countTime instead of jumping to it. The format gets
    /// the shortened number as {0} and its suffix as {1} (see AmountUtils).
    /// </summary>
    [RequireComponent(typeof(Text))]
    public abstract class SmoothCountText<T> : MonoBehaviour
    {
        [SerializeField]
        private float countTime = 0.5f;

        [SerializeField]
        private string format = "{0:0.##}{1}";

        [SerializeField]
        private bool truncate;

        private Text text;
        private double shown;
        private double from;
        private double target;
        private float timer;
        private bool counting;

        private Text Text
        {
            get { return text ?? (text = GetComponent<Text>()); }
        }

        public T Value
        {
            set { SetValue(value, false); }
        }

        public string Format
        {
            set
            {
                format = value;
                UpdateText();
            }
        }

        public bool Truncate
        {
            set
            {
                truncate = value;
                UpdateText();
            }
        }

        protected abstract double ToDouble(T value);

        /// <summary>
        /// force shows the amount at once; otherwise the count starts from the amount shown now.
        /// </summary>
        public void SetValue(T value, bool force)
        {
            target = ToDouble(value);
            // An inactive object gets no Update, so it jumps too.
            if (force || countTime <= 0f || !isActiveAndEnabled)
            {
                shown = target;
                counting = false;
                UpdateText();
                return;
            }

            from = shown;
            timer = 0f;
            counting = true;
        }

        private void Update()
        {
            if (!counting)
            {
                return;
            }

            timer += Time.deltaTime;
            float progress = Mathf.Clamp01(timer / countTime);
            shown = from + (target - from) * progress;
            counting = progress < 1f;
            UpdateText();
        }

        private void OnDisable()
        {
            // A count cut short by disabling ends at its target.
            if (counting)
            {
                counting = false;
                shown = target;
                UpdateText();
            }
        }

        private void UpdateText()
        {
            Text.text = shown.ToPrettyString(truncate, format, false);
        }
    }
}
