/*
 * Tints one part of a detail scheme according to the selected detail type, the pointer pressing
 * the part, and whether that detail is fully upgraded. Awake gives the part image its own material
 * copy and makes a second copy shared by the painting images, so setting the "_Paint" color
 * doesn't affect other users of the source material. SchemePartController's pointer down and up
 * events, together with the external calls OnTypeSelected and OnDetailWithTypeFullUpgraded, all
 * lead to UpdateColor. UpdateColor picks one color and splits it between the image tint and the
 * paint color.
 */
using System;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Common;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.Info
{
    [RequireComponent(typeof(Image), typeof(SchemePartController))]
    public class SchemeItemPainter : MonoBehaviour
    {
        [SerializeField] private GameObject fullUpgradeDecorContainer;
        [SerializeField] private Color defaultColor = ColorUtils.FromHex(0x000000FF);
        [SerializeField] private Color inactiveColor = ColorUtils.FromHex(0xD6D9E0FF);
        [SerializeField] private Color lockedColor = ColorUtils.FromHex(0x05315AFF);

        [SerializeField] private Image[] paintingImages;
        [SerializeField] private Image[] colorisedImages;
        [SerializeField] private DetailType type;

        private SchemePartController partController;
        private Image partImage;
        private CompositeDisposable commonSub = new CompositeDisposable();

        private bool detailOnSelection;
        private DetailType selectedType;
        private bool detailFullUpgraded;

        private Material paintingMaterial;

        public DetailType Type => type;

        private void Awake()
        {
            partImage = GetComponent<Image>();
            partController = GetComponent<SchemePartController>();

            Material partMaterial = new Material(partImage.material);
            partImage.material = partMaterial;
            paintingMaterial = new Material(partMaterial);

            for (int i = 0; i < paintingImages.Length; i++)
            {
                paintingImages[i].material = paintingMaterial;
            }

            // Sets the unselected color before any selection or pointer event arrives.
            OnTypeSelected(DetailType.None);
        }

        private void Start()
        {
            partController.OnPointerDown.Subscribe(OnDetailPointerDown).AddTo(commonSub);
            partController.OnPointerUp.Subscribe(OnDetailPointerUp).AddTo(commonSub);
        }

        private void OnDestroy()
        {
            RxUtils.SafeUnsubscribe(ref commonSub);
        }

        public void OnTypeSelected(DetailType type)
        {
            selectedType = type;

            UpdateColor();
        }

        public void OnDetailWithTypeFullUpgraded(DetailType type, bool upgraded)
        {
            // Updates the flag only for this part's own type, but always recolors.
            if (this.type == type)
                detailFullUpgraded = upgraded;

            UpdateColor();
        }

        private void OnDetailPointerDown(Null @null)
        {
            detailOnSelection = true;

            UpdateColor();
        }

        private void OnDetailPointerUp(Null @null)
        {
            detailOnSelection = false;

            UpdateColor();
        }

        private void UpdateColor()
        {
            Color color;

            // A selected or pressed part uses its type's color. With nothing selected, the part
            // uses the locked color if fully upgraded and the default color if not. Any other
            // selection makes it inactive.
            if (selectedType == type || detailOnSelection)
                color = ColorUtils.FromHex(DetailsUtils.GetColorByDetailType(type));
            else if (selectedType == DetailType.None)
                color = detailFullUpgraded ? lockedColor : defaultColor;
            else
                color = inactiveColor;

            // A fully upgraded part carries the color in its image tint and paints white.
            // Otherwise the tint is white and the color goes into the material's paint.
            Color brandColor = detailFullUpgraded ? color : Color.white;
            Color paintColor = !detailFullUpgraded ? color : Color.white;

            partImage.color = brandColor;
            Paint(partImage.material, paintColor);

            UpdateFullDecor(brandColor);
        }

        private void UpdateFullDecor(Color color)
        {
            if (fullUpgradeDecorContainer == null)
                return;

            // The decor is shown only for a fully upgraded detail, and only then are its material
            // and images recolored.
            fullUpgradeDecorContainer.SetActive(detailFullUpgraded);

            if (!detailFullUpgraded)
                return;

            Paint(paintingMaterial, color);

            for (int i = 0; i < colorisedImages.Length; i++)
            {
                colorisedImages[i].color = color;
            }
        }

        private void Paint(Material material, Color color)
        {
            material.SetColor("_Paint", color);
        }
    }
}
