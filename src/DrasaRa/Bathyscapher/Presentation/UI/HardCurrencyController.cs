/*
 * Shows the player's current hard currency in a text label and keeps it updated from the shopping
 * manager's change stream. If a SmoothCurrencyCountText sits on the same object, it receives each
 * value. Otherwise the value is formatted straight into the required Text. The initial value is
 * pushed with force set to true, later changes with false.
 */
using UnityEngine;
using Zenject;
using DrasaRa.Bathyscapher.ViewModel.Amounts;
using DrasaRa.Bathyscapher.Model.Shoping;
using UniRx;
using DrasaRa.Bathyscapher.Views.UI;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI
{
    [RequireComponent(typeof(Text))]
    public class HardCurrencyController : MonoBehaviour
    {
        #region Fields
        private IShopingManager manager;
        private SmoothCurrencyCountText smoothText;
        private Text text;
        private System.IDisposable disposable;
        #endregion Fields

        #region Public Methods
        [Inject]
        private void Init(IShopingManager shopingManager)
        {
            manager = shopingManager;
        }

        /// <summary>
        /// Uses manager, so injection must have run before Awake.
        /// </summary>
        private void Awake()
        {
            // The plain Text is only fetched when there is no smooth counter, so exactly one of
            // smoothText and text is used.
            smoothText = GetComponent<SmoothCurrencyCountText>();
            if (smoothText == null)
            {
                text = GetComponent<Text>();
            }

            disposable = manager.State.OnHardCurrencyChanged.Subscribe(OnCurrencyChanged);
            // Pushed once directly so the label is correct before the first change notification
            // arrives.
            OnCurrencyChanged(manager.State.HardCurrency, true);
        }

        private void OnDestroy()
        {
            disposable.SafeUnsubscribe();
        }
        #endregion Public Methods

        #region Private Methods
        private void OnCurrencyChanged(Model.CurrencyAmount amount)
        {
            OnCurrencyChanged(amount, false);
        }

        private void OnCurrencyChanged(Model.CurrencyAmount amount, bool force)
        {
            if (smoothText != null)
            {
                smoothText.SetValue(amount, force);
            }
            else
            {
                // The format "{0:0.##}{1}" shows the first value with at most two decimal places.
                text.text = AmountUtils.ToPrettyString(amount, false, "{0:0.##}{1}", false);
            }
        }
        #endregion Private Methods
    }
}
