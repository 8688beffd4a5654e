/*
 * Shows how much health the rockfall player has lost, as a slider and a percent label, and plays a
 * hit sound on damage unless the paywall is on. Awake subscribes to rockfall changes, which reset
 * the slider range to BaseHealth, and to health changes; both paths end in UpdateHealth.
 */
using System;
using TorroLor.GameCore;
using DrasaRa.Bathyscapher.Audio;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Paywall;
using DrasaRa.Bathyscapher.Model.Gaming.Rockfall;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Null = TorroLor.Null;

namespace DrasaRa.Bathyscapher.Presentation.Game.UI
{

    [RequireComponent(typeof(CanvasGroup))]
    public class RockfallHealthBar : MonoBehaviour
    {
        
        public Slider slider;
        public Text percentText;
        
        private IGamingManager gaming;

        private RockfallPlayer player;
        
        private SoundManager soundManager;
        
        private IDisposable paywallSubscription;
        private IDisposable rockfallModuleSubscription;
        private IDisposable playerSubscription;
        private IDisposable damageSubscription;

        [Inject]
        private void Inject(IGamingManager gaming, SoundManager soundManager)
        {
            this.gaming = gaming;
            this.soundManager = soundManager;
        }

        void Awake()
        {
            // gaming is used here, so injection must run before Awake.
            player = gaming.State.Rockfall.Player;
            
            rockfallModuleSubscription = gaming.State.Rockfall.OnRockfallChanged.Subscribe(OnRockfallChanged);
            playerSubscription = player.OnCurrentHealthChanged.Subscribe(UpdateHealth);
            // AddTo ties this subscription to the GameObject's lifetime, while the other two are
            // released in OnDestroy.
            player.OnDamage.Subscribe(_ => OnDamage()).AddTo(this);
            OnRockfallChanged();
        }

        void OnDestroy()
        {
            player = null;
            RxUtils.SafeUnsubscribe(ref paywallSubscription);
            RxUtils.SafeUnsubscribe(ref rockfallModuleSubscription);
            RxUtils.SafeUnsubscribe(ref playerSubscription);
        }
        
        private void OnDisable()
        {
            
            LeanTween.cancel(gameObject);
        }

        void OnRockfallChanged(Null nul = null)
        {
            slider.minValue = 0;
            slider.maxValue = player.BaseHealth;
            UpdateHealth(player.CurrentHealth);
        }

        void UpdateHealth(int health)
        {
            // The slider is inverted: its value is health lost, so it fills as health falls.
            slider.value = slider.maxValue - health;
            // Example: BaseHealth 200 and health 150 give 50/200×100 = "25%". Flooring turns
            // health 1 into 99.5, shown as "99%".
            percentText.text = $"{Mathf.FloorToInt((float) (player.BaseHealth - health) / player.BaseHealth * 100)}%";
        }

        private void OnDamage()
        {
            // Hits make no sound while the paywall is on.
            if (gaming.State.PaywallManager.CurrentPaywall.IsEnabled)
            {
                return;
            }
            soundManager.Play(TypesOfSound.RockfallHit);
        }
    }
}
