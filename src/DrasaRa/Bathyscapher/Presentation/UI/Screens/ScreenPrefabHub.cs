/*
 * Indexes the serialized screen prefabs by their ScreenType value and instantiates the matching
 * one through a Zenject container. PrepareData must run before GetScreenByType, because only
 * PrepareData creates the lookup array.
 */
using System;
using DrasaRa.Bathyscapher.ViewModel.UI.Screens;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens
{
    public class ScreenPrefabHub : ScriptableObject, IScreenHub
    {
        [SerializeField]
        private Screen[] screens;

        private Screen[] screenByType;

        public void PrepareData()
        {
            screenByType = new Screen[Enum.GetNames(typeof(ScreenType)).Length];
            if (screens == null)
                return;

            // If two prefabs share a type, the later one in the array wins.
            foreach (Screen screen in screens)
                screenByType[(int) screen.Type] = screen;
        }

        public Screen GetScreenByType(DiContainer container, ScreenType type)
        {
            int index = (int) type;

            // Out-of-range or unregistered types return null instead of throwing.
            if (index < 0 || index >= screenByType.Length)
                return null;

            Screen screenPrefab = screenByType[index];
            if (screenPrefab == null)
                return null;

            return container.InstantiatePrefabForComponent<Screen>(screenPrefab);
        }
    }
}
