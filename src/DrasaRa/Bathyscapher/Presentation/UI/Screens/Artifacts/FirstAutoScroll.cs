/*
 * Once on start, waits delay seconds and then eases the ScrollRect content's anchored Y from 0 to
 * necessaryPosition over time seconds, keeping X at 0.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Artifacts
{
    [RequireComponent(typeof(ScrollRect))]
    public class FirstAutoScroll : MonoBehaviour
    {
        [SerializeField] private float necessaryPosition;
        [SerializeField] private float time;
        [SerializeField] private float delay;
        private ScrollRect scrollRect;

        private void Start()
        {
            // RequireComponent guarantees that this ScrollRect exists.
            scrollRect = GetComponent<ScrollRect>();
            LTSeq seq = LeanTween.sequence(true);
            seq.append(delay);
            seq.append(LeanTween.value(gameObject, (float value) =>
            {
                scrollRect.content.anchoredPosition = new Vector2(0, value);
            }, 0, necessaryPosition, time).setEaseOutQuad());
        }
    }

}
