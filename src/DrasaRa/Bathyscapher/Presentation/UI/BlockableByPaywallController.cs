/*
 * Shows one set of objects and components while the current paywall is disabled, and swaps to a
 * blocking set while it is enabled. The state is applied once in Awake. With autoCheck set, the
 * paywall enable and disable events keep it in step. Otherwise a caller must invoke CheckState to
 * refresh it. Both subscriptions live in one CompositeDisposable that is released in OnDestroy.
 */
using UnityEngine;
using Zenject;

using TorroLor;
using UniRx;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Paywall;

namespace DrasaRa.Bathyscapher.Presentation.UI
{
    public class BlockableByPaywallController : MonoBehaviour
    {
        
        /// <summary>
        /// When true, the controller follows paywall events itself, and CheckState does nothing.
        /// </summary>
        [SerializeField]
        private bool autoCheck;
        
        [Header("Active")]
        [SerializeField]
        private GameObject[] activeObjects;
        [SerializeField]
        private MonoBehaviour[] activeComponents;
        
        [Header("Blocking")]
        [SerializeField]
        private GameObject[] blockingObjects;
        [SerializeField]
        private MonoBehaviour[] blockingComponents;
        
        
        private PaywallManager paywallManager;
        /// <summary>
        /// Collects the autoCheck subscriptions so that OnDestroy can release them together.
        /// </summary>
        private CompositeDisposable subscription = new CompositeDisposable();
        
        [Inject]
        void Inject(IGamingManager gaming)
        {
            paywallManager = gaming.State.PaywallManager;
        }

        void Awake()
        {
            // Awake dereferences paywallManager, so Inject must already have run.
            if (autoCheck) {
                paywallManager.OnPaywallEnabled.Subscribe(OnPaywallEnabled).AddTo(subscription);
                paywallManager.OnPaywallDisabled.Subscribe(OnPaywallDisabled).AddTo(subscription);
            }
            
            // Call first time it works (because of MonoBehaviours executions order)
            if (paywallManager.CurrentPaywall.IsEnabled)
                OnPaywallEnabled();
            else
                OnPaywallDisabled();
        }

        void OnDestroy()
        {
            subscription.SafeUnsubscribe();
        }
        
        public void CheckState() {
            // Returns early because, with autoCheck, the event subscriptions already keep the
            // state current.
            if (autoCheck)
                return;
            
            if (paywallManager.CurrentPaywall.IsEnabled)
                OnPaywallEnabled();
            else
                OnPaywallDisabled();
        }

        /// <summary>
        /// The defaulted Null parameter lets this handler be used both as an event subscriber and
        /// as a plain call from Awake and CheckState.
        /// </summary>
        private void OnPaywallEnabled(Null _ = null)
        {
            ChangeGameObjectsActivity(activeObjects, false);
            ChangeGameObjectsActivity(blockingObjects, true);

            ChangeComponentsEnable(activeComponents, false);
            ChangeComponentsEnable(blockingComponents, true);
        }
        
        private void OnPaywallDisabled(Null _ = null)
        {
            ChangeGameObjectsActivity(activeObjects, true);
            ChangeGameObjectsActivity(blockingObjects, false);
            
            ChangeComponentsEnable(activeComponents, true);
            ChangeComponentsEnable(blockingComponents, false);
        }

        /// <summary>
        /// Sets every GameObject in the array, and an empty array changes nothing.
        /// </summary>
        private void ChangeGameObjectsActivity(GameObject[] gos, bool active)
        {
            for (int i = 0; i < gos.Length; i++)
                gos[i].SetActive(active);
        }

        /// <summary>
        /// Toggles enabled rather than active, so the components' GameObjects stay active while
        /// only their Unity callbacks such as Update stop or resume.
        /// </summary>
        private void ChangeComponentsEnable(MonoBehaviour[] components, bool enabled)
        {
            for (int i = 0; i < components.Length; i++)
                components[i].enabled = enabled;
        }
    }
}
