using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration
{
    /// <summary>
    /// Where collected resources fly to (the hold): shows the collected amount where the resource
    /// was taken and gives the destination a short punch.
    /// </summary>
    public class ResourcesCollectorController : MonoBehaviour
    {
        [SerializeField] private Transform destination;
        [SerializeField] private SpiritOfResourceDispencer spiritDispencer;
        [SerializeField] private float punchScale = 1.15f;
        [SerializeField] private float punchTime = 0.1f;

        private Vector3 originScale;
        private bool punching;

        public Transform Destination => destination != null ? destination : transform;

        private void Awake()
        {
            originScale = Destination.localScale;
        }

        public void ShowCollect(Vector3 worldPos, ResourceAmount amount)
        {
            if (spiritDispencer != null)
            {
                spiritDispencer.ShowBehaviour(worldPos, amount);
            }

            // One punch at a time; collects during a punch only show their amount.
            if (punching)
            {
                return;
            }

            punching = true;
            var target = Destination.gameObject;
            LeanTween.scale(target, originScale * punchScale, punchTime).setEaseOutQuad().setOnComplete(() =>
            {
                LeanTween.scale(target, originScale, punchTime).setEaseInQuad().setOnComplete(() => punching = false);
            });
        }
    }
}
