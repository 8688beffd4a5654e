/*
 * Shows the chest key count, or an infinity sign when the subscription includes the UNLIMITED_KEYS
 * feature. A button that opens the subscription alert for that feature is shown only while the
 * feature is unavailable. Both a key count change and a subscription change trigger a refresh, and
 * Awake applies the current values right after subscribing.
 */
using System;

using UnityEngine.UI;
using UnityEngine;

using Zenject;

using UniRx;

using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;
using DrasaRa.Bathyscapher.Model.Shoping;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;

namespace DrasaRa.Bathyscapher.Presentation.UI
{
    public class ChestKeysPresenter : MonoBehaviour
    {
        [SerializeField]
        private Button unlimitedKeysButton;
        [SerializeField]
        private Text text;

        private IShopingManager manager;
        private ScreenSystem screenSystem;

        [Inject]
        void Init(IShopingManager shopingManager, ScreenSystem screenSystem)
        {
            this.manager = shopingManager;
            this.screenSystem = screenSystem;
        }

        void Awake()
        {
            // AddTo(this) disposes these subscriptions when this GameObject is destroyed.
            manager.State.OnChestKeysCountChanged.Subscribe(OnKeysCountChanged).AddTo(this);
            manager.State.SubscriptionModule.OnChangeSubscription.Subscribe(_ => OnChangeSubscription()).AddTo(this);
			
            OnKeysCountChanged(manager.State.ChestKeys);

            unlimitedKeysButton.OnClickAsObservable().Subscribe(_ => screenSystem.ShowSubscriptionAlert(SubscriptionFeature.UNLIMITED_KEYS)).AddTo(this);
            
            unlimitedKeysButton.gameObject.SetActive(!manager.State.SubscriptionModule.IsThisFeatureAvailable(SubscriptionFeature.UNLIMITED_KEYS) );
        }

        private void OnKeysCountChanged (PLong amount)
        {
            // The feature check wins over the count, so the amount passed in is ignored while
            // unlimited keys are available.
            if (manager.State.SubscriptionModule.IsThisFeatureAvailable(SubscriptionFeature.UNLIMITED_KEYS)) {
                text.text = "∞";
            } else {
                text.text = amount.Value.ToString();
            }
        }
        
        private void OnChangeSubscription ()
        {
            // A subscription change can alter both the button and the text, so both are
            // re-evaluated, using the current key count.
            unlimitedKeysButton.gameObject.SetActive(!manager.State.SubscriptionModule.IsThisFeatureAvailable(SubscriptionFeature.UNLIMITED_KEYS));
            OnKeysCountChanged(manager.State.ChestKeys);
        }
    }
}
