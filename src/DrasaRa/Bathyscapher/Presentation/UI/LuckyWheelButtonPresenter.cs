/*
 * Forwards a click on the lucky wheel button to the injected ScreenSystem, which opens the lucky
 * wheel screen; Zenject must call Init before OnClick works.
 */
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using UnityEngine;
using Zenject;

using DrasaRa.Bathyscapher.Presentation.UI.Localization;

namespace DrasaRa.Bathyscapher.Presentation.UI
{
    public class LuckyWheelButtonPresenter : MonoBehaviour
    {
        private ScreenSystem system;
        
        [Inject]
        private void Init(ScreenSystem system)
        {
            this.system = system;
        }
        
        public void OnClick()
        {
            system.ShowLuckyWheel();
        }
    }
}
