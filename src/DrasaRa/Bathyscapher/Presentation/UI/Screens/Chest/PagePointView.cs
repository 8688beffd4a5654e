using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Chest
{
    /// <summary>
    /// Page dot under the chest rewards; the current page's dot is the active one.
    /// </summary>
    public class PagePointView : MonoBehaviour
    {
        [SerializeField] private GameObject activePoint;
        [SerializeField] private GameObject inactivePoint;

        public void SetPointPageActive()
        {
            activePoint.SetActive(true);
            inactivePoint.SetActive(false);
        }

        public void SetPointPageInactive()
        {
            activePoint.SetActive(false);
            inactivePoint.SetActive(true);
        }
    }
}
