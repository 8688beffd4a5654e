using System;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.DetailsStore
{
    /// <summary>
    /// Card of the part installed on the vessel, above the parts list; the header clipper keeps it
    /// at the top while the list scrolls.
    /// </summary>
    [RequireComponent(typeof(ScrollHeaderClipper))]
    public class InstalledDetailListItem : MonoBehaviour
    {
        [SerializeField] private Image icon;
        [SerializeField] private Text levelText;
        [SerializeField] private Localize nameLoc;
        [SerializeField] private GameObject fullUpgradeMark;
        [SerializeField] private CanvasGroup content;
        [SerializeField] private float fadeTime = 0.15f;
        [SerializeField] private float dockingTime = 0.2f;
        [SerializeField] private float showedDelay = 0.5f;

        private BathyscapheModule module;
        private Detail detail;
        private DetailsListController detailsListController;
        private RectTransform rectTransform;
        private bool needShowFullUpgrade = true;

        public Detail Detail
        {
            get { return detail; }
            set
            {
                detail = value;
                UpdateView();
            }
        }

        /// <summary>
        /// Set once the list has the preview sprites, so the icon can be shown.
        /// </summary>
        public DetailsListController DetailsListController
        {
            set
            {
                detailsListController = value;
                UpdateView();
            }
        }

        public RectTransform RectTransform => rectTransform ?? (rectTransform = GetComponent<RectTransform>());

        /// <summary>
        /// The install animation hides the full-upgrade mark while the card moves.
        /// </summary>
        public bool NeedShowFullUpgrade
        {
            set
            {
                needShowFullUpgrade = value;
                UpdateFullUpgrade();
            }
        }

        [Inject]
        private void Inject(IGamingManager gaming)
        {
            module = gaming.State.BathyscapheModule;
        }

        /// <summary>
        /// The old part fades out, the new one drops in from a larger scale (onDocking when it lands),
        /// and onShowed follows after showedDelay.
        /// </summary>
        public void SetDetailAnimated(Detail newDetail, Action onShowed, Action onDocking)
        {
            var sequence = LeanTween.sequence();
            sequence.append(LeanTween.alphaCanvas(content, 0, fadeTime));
            sequence.append(() =>
            {
                Detail = newDetail;
                icon.transform.localScale = new Vector3(1.5f, 1.5f, 1f);
            });
            sequence.append(LeanTween.alphaCanvas(content, 1, fadeTime));
            sequence.append(LeanTween.scale(icon.gameObject, Vector3.one, dockingTime).setEaseInQuad());
            sequence.append(() => onDocking?.Invoke());
            sequence.append(showedDelay);
            sequence.append(() => onShowed?.Invoke());
        }

        private void UpdateView()
        {
            if (detail == null)
            {
                content.alpha = 0;
                return;
            }

            content.alpha = 1;
            nameLoc.SetTerm(detail.baseData.name);
            levelText.text = detail.Level.ToString();
            if (detailsListController != null)
                icon.sprite = detailsListController.GetSpritePrewievDetail(detail);

            UpdateFullUpgrade();
        }

        private void UpdateFullUpgrade()
        {
            fullUpgradeMark.SetActive(needShowFullUpgrade && detail != null && module.Bathyscaphe.IsDetailFullyUpgraded(detail.Type));
        }
    }
}
