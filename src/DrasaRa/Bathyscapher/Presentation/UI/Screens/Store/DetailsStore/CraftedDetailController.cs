using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.DetailsStore
{
    /// <summary>
    /// Crafted stage: the part waits to be installed on the vessel.
    /// </summary>
    public class CraftedDetailController : BaseDetailController
    {
        [SerializeField] private Button installButton;
        [SerializeField] private float scrollDelay = 0.2f;

        public Button InstallButton => installButton;

        private void Awake()
        {
            installButton.OnClickAsObservable().Subscribe(_ => Install()).AddTo(this);
        }

        public override void UpdateViews()
        {
            base.UpdateViews();
            if (Detail == null)
                return;

            // A part that has just been crafted is brought into view once the item has resized.
            LeanTween.delayedCall(gameObject, scrollDelay, ScrollToItem);
        }

        private void Install()
        {
            if (Detail != null)
                Module.Bathyscaphe.InstallDetail(Detail.Id, RequestUpdate, null);
        }
    }
}
