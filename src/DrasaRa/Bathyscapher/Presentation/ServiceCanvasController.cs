/*
 * Keeps the service canvas and the alerts canvas alive across scene loads. It exposes its clan,
 * alerts and notification references to other code through read-only properties.
 */
using TorroLor.GameCore.Features.Notifications;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation
{
    public class ServiceCanvasController : MonoBehaviour
    {


        [SerializeField]
        private CanvasGroup clanCanvasGroup;
        
        [SerializeField]
        private Canvas alertsCanvas;
        
        [SerializeField]
        private RectTransform clans;

        [SerializeField]
        private RectTransform alerts;
        
        [SerializeField]
        private RectTransform clansFragment;
        
        [SerializeField]
        private NotificationController notificationController;

        public CanvasGroup ClanCanvasGroup => clanCanvasGroup;

        public RectTransform Clans => clans;

        public RectTransform ClansFragment => clansFragment;

        public RectTransform Alerts => alerts;

        public NotificationController NotificationController => notificationController;

        void Awake()
        {
            DontDestroyOnLoad(gameObject);
            // Marked separately so the alerts canvas also persists when it lives outside this
            // object's hierarchy.
            DontDestroyOnLoad(alertsCanvas.gameObject);
        }
    }
}
