/*
 * Converts normalized track positions into x offsets for marker rectangles, keeping markers at
 * least one step apart and within the track width. Positions that arrive before the track's width
 * is known are held and applied once the first FixedUpdate marks the controller as initialized.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.Clans.BattleRace
{
    [RequireComponent(typeof(RectTransform))]
    public class BattleRacePositioningController : MonoBehaviour
    {
        [SerializeField]
        private float withStartupOffset = 20f;
        [SerializeField]
        private float withoutStartupOffset = 12f;
        [SerializeField]
        private float step = 18f;
        [SerializeField]
        private RectTransform[] markers;

        /// <summary>
        /// Only the latest request is kept while waiting; an earlier one is overwritten.
        /// </summary>
        private float[] pendingPositions;
        private bool pendingOnStartupValue;

        private bool _initialized;
        private RectTransform _rectTransform;

        private bool Initialized
        {
            get
            {
                return _initialized;
            }
            set
            {
                if (_initialized == value)
                {
                    return;
                }

                _initialized = value;

                // Pending positions are applied only on the change to true and then cleared, so
                // they are not replayed.
                if (!_initialized || pendingPositions == null)
                {
                    return;
                }
                SetupPositions(pendingPositions, pendingOnStartupValue);
                pendingPositions = null;
            }
        }

        private RectTransform RectTransform
            => _rectTransform ?? (_rectTransform = GetComponent<RectTransform>());

        private void FixedUpdate()
        {
            //only for calculate rect from layer
            enabled = false;
            // Setting this replays any SetupPositions call that came before the layout gave the
            // rect its width.
            Initialized = true;
        }

        public void SetupPositions(float[] inPositions, bool onStartup)
        {
            //Wait to install size
            if (!Initialized)
            {
                pendingPositions = inPositions;
                pendingOnStartupValue = onStartup;
                return;
            }

            //Null check
            if (inPositions == null || inPositions.Length == 0)
            {
                return;
            }

            var places = new float[inPositions.Length];

            var width = RectTransform.rect.width;
            var previous = -1f;
            // This pass walks from the last index to the first, so each marker lies at least one
            // step to the right of the marker after it, capped at width minus
            // withoutStartupOffset. The cap can break that spacing, so the second pass walks
            // forward and pushes later markers left. For example, width 300, step 18, offset 12
            // and three positions of 1.0 give 288, 270 and 252.
            for (int i = places.Length - 1; i >= 0; i--)
            {
                places[i] = CalculatePosition(inPositions[i], width, onStartup);
                places[i] = Mathf.Min(Mathf.Max(previous, places[i]), width - withoutStartupOffset);
                previous = places[i] + step;
            }
            var next = places[0] - step;
            for (int i = 1; i < places.Length; i++)
            {
                places[i] = Mathf.Min(next, places[i]);
                next = places[i] - step;
            }
            for (int i = 0; i < places.Length; i++)
            {
                // Positions beyond the marker count are dropped, and extra markers keep their old
                // place.
                if (i >= markers.Length)
                {
                    break;
                }
                var position = markers[i].anchoredPosition;
                position.x = places[i];
                markers[i].anchoredPosition = position;
            }
        }

        private float CalculatePosition(float inPosition, float inWidth, bool onStartup)
        {
            // Left-half points are clamped at 0 and shifted right by the startup or normal offset,
            // so 0 becomes 20 in startup mode. Right-half points are clamped to the width.
            var position = inPosition * inWidth;
            if (inPosition < 0.5f)
            {
                position = Mathf.Max(0f, position);
                position += onStartup ? withStartupOffset : withoutStartupOffset;
            }
            else
            {
                position = Mathf.Min(inWidth, position);
            }
            return position;
        }
    }
}
