/*
 * Tints a Graphic on the same GameObject with one preset color per afloat mood: morning, day,
 * evening, night, storm or tutorial. AfloatScreen calls the matching SetupFor method on each
 * colorizer it holds.
 */
using UnityEngine;
using UnityEngine.UI;
using DrasaRa.Common;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Afloat
{
    public class AfloatDayColorizer : MonoBehaviour
    {
        [SerializeField]
        private Color morningColor = ColorUtils.FromHex(0xfbf4b1ffu);
        [SerializeField]
        private Color dayColor = ColorUtils.FromHex(0xc3e7e2ffu);
        [SerializeField]
        private Color eveningColor = ColorUtils.FromHex(0x7e9ca4ffu);
        [SerializeField]
        private Color nightColor = ColorUtils.FromHex(0x272a3bffu);
        [SerializeField]
        private Color stormColor = ColorUtils.FromHex(0x1e2e2fffu);
        [SerializeField]
        private Color tutorialColor = ColorUtils.FromHex(0x60c6c3ffu);


        /// <summary>
        /// Fetched in Awake, so the SetupFor methods need Awake to have run and a Graphic on this
        /// object.
        /// </summary>
        private Graphic graphic;

        private void Awake()
        {
            graphic = GetComponent<Graphic>();
        }

        public void SetupForNight()
        {
            graphic.color = nightColor;
        }

        public void SetupForMorning()
        {
            graphic.color = morningColor;
        }

        public void SetupForDay()
        {
            graphic.color = dayColor;
        }

        public void SetupForEvening()
        {
            graphic.color = eveningColor;
        }

        public void SetupForStorm()
        {
            graphic.color = stormColor;
        }

        public void SetupForTutorial()
        {
            graphic.color = tutorialColor;
        }
    }
}
