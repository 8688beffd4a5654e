/*
 * Switches the battle race background between a start layout and a middle layout;
 * ExecuteInEditMode makes the component run in the editor as well.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.Clans.BattleRace
{
    [ExecuteInEditMode]
    public class BattleRaceBackgroundController : MonoBehaviour
    {
        [SerializeField] private GameObject startLineObject;
        [SerializeField] private RectTransform leftPartGradient;
        [SerializeField] private RectTransform rightPartGradient;

        internal void SetMode(bool startupMode)
        {
            if (startupMode)
            {
                this.SetStartMode();
            }
            else
            {
                this.SetMiddleMode();
            }
        }

        /// <summary>
        /// Start layout: the start line is visible, the left gradient is hidden, and the right
        /// gradient's minimum anchor moves to the left edge, so it stretches from x = 0.
        /// </summary>
        private void SetStartMode()
        {
            this.startLineObject.SetActive(true);
            this.leftPartGradient.gameObject.SetActive(false);
            this.rightPartGradient.anchorMin = new Vector2(0, 0);
        }

        /// <summary>
        /// Middle layout: the start line is hidden, the left gradient is shown, and the right
        /// gradient is anchored from the horizontal center (x = 0.5).
        /// </summary>
        private void SetMiddleMode()
        {
            this.startLineObject.SetActive(false);
            this.leftPartGradient.gameObject.SetActive(true);
            this.rightPartGradient.anchorMin = new Vector2(0.5f, 0);
        }
    }
}
