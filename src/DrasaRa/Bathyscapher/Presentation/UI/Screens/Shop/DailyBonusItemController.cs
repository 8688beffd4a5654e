/*
 * Renders one day cell of the daily bonus strip. The caller first fills in the day number and
 * hard-currency reward with SetParameters, then calls one of SetLastDay, SetСurrentDay or
 * SetFutureDay. Each of these recolours the background and both texts and shows or hides the make
 * object.
 */
using UnityEngine;
using UniRx;
using UnityEngine.UI;
using I2.Loc;
using DrasaRa.Bathyscapher.Model;
using DrasaRa.Bathyscapher.ViewModel.Amounts;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Shop
{
    public class DailyBonusItemController : MonoBehaviour
    {
        [SerializeField] private Text day;
        [SerializeField] private LocalizationParamsManager dayL10nParams;
        [SerializeField] private Text hardCurrency;
        [SerializeField] private GameObject make;
        [SerializeField] private Color colorBgYellow;
        [SerializeField] private Color colorBgDim;
        [SerializeField] private Color colorTextBlue;
        [SerializeField] private Color colorTextDim;
        [SerializeField] private Color colorTextGray;

        /// <summary>
        /// Looks up the Image on this same GameObject on every access; it serves as the cell
        /// background.
        /// </summary>
        public Image Image
        {
            get { return GetComponent<Image>(); }
        }

        public void SetParameters(int days, CurrencyAmount currencyAmount)
        {
            hardCurrency.text = AmountUtils.ToPrettyString(currencyAmount);

            // The day number goes through the localization parameter VALUE instead of being
            // written to day.text, so the surrounding localized term is kept.
            dayL10nParams.SetParameterValue("VALUE", days.ToString());
        }

        public void SetLastDay()
        {
            Image.color = colorBgDim;
            day.color = colorTextDim;
            hardCurrency.color = colorTextDim;
            // Only this state shows make; the other two hide it.
            make.SetActive(true);
        }

        public void SetСurrentDay()
        {
            Image.color = colorBgYellow;
            day.color = colorTextBlue;
            hardCurrency.color = colorTextBlue;
            make.SetActive(false);
        }

        public void SetFutureDay()
        {
            // The opaque white background comes from code, not from a serialized colour. The
            // amount text stays blue, as in the current-day state.
            Image.color = new Color(1f, 1f, 1f, 1f);
            day.color = colorTextGray;

            hardCurrency.color = colorTextBlue;
            make.SetActive(false);
        }
    }
}
