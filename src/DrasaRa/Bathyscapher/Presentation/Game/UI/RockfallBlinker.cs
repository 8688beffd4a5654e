/*
 * Flashes a canvas group when the rockfall player's health changes: on every drop, and on a rise
 * only when showOnHeal is set. Start hides the object, then OnRockfallChanged reactivates it at
 * zero alpha and subscribes once to health changes. Each change fades in over 0.2 s, holds for
 * blinkTime and fades out.
 */
using System;
using TorroLor.GameCore;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Rockfall;
using UniRx;
using UnityEngine;
using Zenject;
using Null = TorroLor.Null;

namespace DrasaRa.Bathyscapher.Presentation.Game.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public class RockfallBlinker : MonoBehaviour
    {
        public bool showOnHeal;

        public float blinkTime = 3f;
        
        private IGamingManager gaming;
        
        private  CanvasGroup canvas;

        private RockfallModule rockfall;
        private RockfallPlayer player;
        private int previousHealth;
        private IDisposable playerSubscription;
        private IDisposable paywallSubscription;
        
        [Inject]
        private void Inject(IGamingManager gaming)
        {
            this.gaming = gaming;
        }

        void Start()
        {
            canvas = GetComponent<CanvasGroup>();
            canvas.alpha = 0;
            // The object is deactivated here and reactivated by OnRockfallChanged just below,
            // which leaves it active but invisible.
            gameObject.SetActive(false);
            rockfall = gaming.State.Rockfall;
            OnRockfallChanged();
        }

        void OnDestroy()
        {
            rockfall = null;
            player = null;
            RxUtils.SafeUnsubscribe(ref paywallSubscription);
            RxUtils.SafeUnsubscribe(ref playerSubscription);
            LeanTween.cancel(gameObject);
        }

        void OnRockfallChanged(Null nul = null)
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
                canvas.alpha = 0;
            }

            // The subscription is made only once; later calls just resync previousHealth.
            if (player == null)
            {
                player = rockfall.Player;
                previousHealth = player.CurrentHealth;
                playerSubscription = player.OnCurrentHealthChanged.Subscribe(OnDamage);
            }
            previousHealth = player.CurrentHealth;
        }


        void OnDamage(int health)
        {
            // Repeated values are ignored so they cause no blink.
            if (previousHealth == health)
            {
                return;
            }
            
            if (showOnHeal || previousHealth > health)
            {
                // Pending tweens are cancelled so a new hit restarts the whole blink. For example,
                // with hits at t=0 and t=2 and a blinkTime of 3, the fade-out starts at 5 rather
                // than 3.
                LeanTween.cancel(canvas.gameObject);
                LeanTween.alphaCanvas(canvas, 1, 0.2f);
                LeanTween.alphaCanvas(canvas, 0, 0.2f).setDelay(blinkTime);
            }
            // The new value is recorded for heals and drops alike, so the next comparison uses it.
            previousHealth = health;
        }
    }
}
