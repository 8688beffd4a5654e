/*
 * Applies one color, alpha included, to a fixed set of UI images and Spine graphics, pushing it to
 * all of them each time Color is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes
{
    /// <summary>
    /// Скрипт для изменения цвета батискафа.
    /// </summary>
    public class BathyscapheColorizer : MonoBehaviour
    {
        public Color Color
        {
            get { return color; }
            set
            {
                color = value;
                UpdateColor();
            }
        }

        [SerializeField]
        private Image[] images;

        [SerializeField]
        private Spine.Unity.SkeletonGraphic[] spines;

        private Color color;

        /// <summary>
        /// Обновить цвет.
        /// </summary>
        private void UpdateColor()
        {
            // Both arrays must be assigned. The getter returns the last color set, not one read
            // back from the graphics.
            for (int i = 0; i < images.Length; i++)
            {
                images[i].color = color;
            }

            for (int i = 0; i < spines.Length; i++)
            {
                spines[i].color = color;
            }
        }
    }
}
