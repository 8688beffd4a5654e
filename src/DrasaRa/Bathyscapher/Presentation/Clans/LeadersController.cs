/*
 * Shows or hides a leaders panel by setting its own GameObject active or inactive.
 */
namespace DrasaRa.Bathyscapher.Presentation.Clans {
    using UnityEngine;

    public class LeadersController : MonoBehaviour {
        internal void Show() {
            this.gameObject.SetActive(true);
        }

        internal void Hide() {
            this.gameObject.SetActive(false);
        }
    }
}
