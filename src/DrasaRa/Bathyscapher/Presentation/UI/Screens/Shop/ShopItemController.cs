/*
 * Fills one shop offer card from shopItem and shopingManager, which the owner sets before calling
 * UpdatePrice. UpdatePrice hides all badges and computes the displayed amount. It then picks the
 * hard-currency or priced button and sets the icons. Finally it shows one badge: the sale badge if
 * the actual reward exceeds the base amount, otherwise the message mark, otherwise a pattern
 * derived from the item index. OnBuyRequest merges clicks from both buttons into a stream of this
 * controller.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using I2.Loc;
using TorroLor.GameCore.Graphic;
using DrasaRa.Bathyscapher.Model;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;
using DrasaRa.Bathyscapher.Model.Shoping;
using DrasaRa.Bathyscapher.ViewModel.Amounts;
using DrasaRa.Bathyscapher.Views.Buttons;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Shop
{
    public class ShopItemController : MonoBehaviour
    {
        [SerializeField] private RectTransform root;
        [SerializeField] private GameObject sale;
        [SerializeField] private TextButton button;
        [SerializeField] private CurrencyButton hardCurrencyButton;
        [SerializeField] private Text pastNumberOfCurrency;

        [SerializeField] private GameObject mark;
        [SerializeField] private Text markText;

        [SerializeField] private GameObject type;
        [SerializeField] private Text numberOfCurrency;
        [SerializeField] private GameObject[] linesInType;
        [SerializeField] private GameObject[] pointInType;

        [SerializeField] private Transform dropStart;
        [SerializeField] private Image icon;
        [SerializeField] private Image saleIcon;
        [SerializeField] private string softCurrencyIconKey;
        [SerializeField] private string hardCurrencyIconKey;
        [SerializeField] private string saleSoftCurrencyIconKey;
        [SerializeField] private string saleHardCurrencyIconKey;

        /// <summary>
        /// Set by the owner before UpdatePrice. NonSerialized keeps these fields out of the
        /// inspector.
        /// </summary>
        [NonSerialized] public ShopItem shopItem;
        [NonSerialized] public IShopingManager shopingManager;

        /// <summary>
        /// The sale branch sets this true and the pattern branch sets it false; the message branch
        /// leaves the previous value.
        /// </summary>
        private bool saleActivated;

        public RectTransform RootRectTransform
        {
            get { return root; }
        }

        public bool SaleActivated
        {
            get { return saleActivated; }
        }

        public Transform DropStart
        {
            get { return dropStart; }
        }

        /// <summary>
        /// Each read builds a new merged stream. Only one of the two buttons is active after
        /// UpdatePrice.
        /// </summary>
        public IObservable<ShopItemController> OnBuyRequest
        {
            get
            {
                return Observable
                    .Merge(
                        button.OnClickAsObservable().Select(_ => this),
                        hardCurrencyButton.OnClickAsObservable().Select(_ => this)
                    );
            }
        }

        public void UpdatePrice()
        {
            // Everything is hidden first, so only the branch taken below turns a badge back on.
            sale.SetActive(false);
            mark.SetActive(false);
            type.SetActive(false);

            CurrencyAmount actualReward = shopingManager.CalculateActualReward(shopItem);

            if (shopItem == null)
            {
                return;
            }

            // Soft items show an amount the manager derives per hard currency; hard items show
            // their own hardCurrency.
            CurrencyAmount currency = shopItem.IsSoft
                    ? shopingManager.CalculateAmountOfSoftCurrencyPerHardCurrency(shopItem)
                    : shopItem.hardCurrency;

            numberOfCurrency.text = AmountUtils.ToPrettyString(currency);

            // Hard-currency items get the amount button, while the rest show the store's localized
            // price on the text button.
            if (shopItem.IsSoldForHardCurrency)
            {
                hardCurrencyButton.gameObject.SetActive(true);
                button.gameObject.SetActive(false);
                hardCurrencyButton.Amount = shopItem.priceHardCurrency;
            }
            else
            {
                hardCurrencyButton.gameObject.SetActive(false);
                button.gameObject.SetActive(true);
                button.Label = shopItem.LocalizedPrice;
            }

            TorroLor.Resolutor.Atlas atlas = UICache.Instance.TakeAtlas("game");
            icon.sprite = atlas[shopItem.IsSoft ? softCurrencyIconKey : hardCurrencyIconKey];
            saleIcon.sprite = atlas[shopItem.IsSoft ? saleSoftCurrencyIconKey : saleHardCurrencyIconKey];

            // Sale example: base 100 and actual 120 show the old 100 in pastNumberOfCurrency and
            // 120 as the main amount. An equal or smaller reward is never a sale.
            if (actualReward > currency)
            {
                saleActivated = true;
                sale.SetActive(true);
                pastNumberOfCurrency.text = AmountUtils.ToPrettyString(currency);
                numberOfCurrency.text = AmountUtils.ToPrettyString(actualReward);
            }
            else if (!string.IsNullOrEmpty(shopItem.message))
            {
                mark.SetActive(true);
                // message is a localization term and is shown upper-cased.
                markText.text = ScriptLocalization.Get(shopItem.message).ToUpperInvariant();
            }
            else
            {
                // Expects at least five entries in both arrays, and resets all columns to lines.
                for (int i = 0; i < 5; i++)
                {
                    linesInType[i].SetActive(true);
                    pointInType[i].SetActive(false);
                }

                // Each step toggles column i % 5 between line and point. For example, index 7
                // toggles columns 0 and 1 twice, leaving points only in columns 2–4; index 5 gives
                // all points, and index 10 gives all lines again.
                for (int i = 0; i < shopItem.index; i++)
                {
                    int colunm = i % 5;

                    if (linesInType[colunm].activeSelf)
                    {
                        linesInType[colunm].SetActive(false);
                        pointInType[colunm].SetActive(true);
                    }
                    else
                    {
                        linesInType[colunm].SetActive(true);
                        pointInType[colunm].SetActive(false);
                    }
                }

                saleActivated = false;
                type.SetActive(true);
            }
        }
    }
}
