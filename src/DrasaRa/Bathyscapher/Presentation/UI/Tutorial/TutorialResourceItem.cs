using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.ViewModel;
using DrasaRa.Bathyscapher.ViewModel.Amounts;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Tutorial
{
    /// <summary>
    /// One resource the tutorial asks for: its icon and the amount needed.
    /// </summary>
    public class TutorialResourceItem : MonoBehaviour
    {
        [SerializeField]
        private Image icon;
        [SerializeField]
        private Text amount;

        public void SetResource(NeededResource resource, ResourceIconContainer iconContainer)
        {
            gameObject.SetActive(true);

            ResourceIconContainer.ResourceIcons icons;
            // An unknown resource keeps the prefab icon.
            if (icon != null && iconContainer != null && iconContainer.TryGetResourceIcons(resource.id_resource, out icons))
            {
                icon.sprite = icons.GetRandomInUiSprite();
            }

            if (amount != null)
            {
                amount.text = resource.amount.ToPrettyString();
            }
        }
    }
}
