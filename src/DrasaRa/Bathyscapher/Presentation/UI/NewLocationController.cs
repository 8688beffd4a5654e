/*
 * On Start, asks the journey state whether the player has entered a new location and, if so, shows
 * the new-location screen for the meta level's location id. The level processor and screen system
 * come from Zenject injection, which must run before Start.
 */
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using System;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI
{
    public class NewLocationController : MonoBehaviour
    {
        private LevelProcessor levelProcessor;
        private ScreenSystem screenSystem;

        private IGamingManager gamingManager;
        private IDisposable subscription;

        [Inject]
        private void Inject(IGamingManager gamingManager, ScreenSystem system)
        {
            this.gamingManager = gamingManager;
            this.levelProcessor = gamingManager.State.Journey.LevelProcessor;
            this.screenSystem = system;
        }

        private void Start()
        {
            // The location id is read from the meta level before CheckUpdateLocation is called.
            CheckLocations(levelProcessor.MetaLevel.LocationId);
        }

        private void CheckLocations(int id)
        {
            var newLocation = gamingManager.State.Journey.CheckUpdateLocation();
            if (!newLocation)
            {
                return;
            }

            screenSystem.ShowNewLocation(id);
        }
    }
}
