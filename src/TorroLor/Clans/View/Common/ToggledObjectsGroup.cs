/*
 * Activates every listed GameObject when the toggle turns on and deactivates them all when it
 * turns off. Nothing is applied at Awake, only on later value changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
namespace TorroLor.Clans.View.Common
{
    public class ToggledObjectsGroup : MonoBehaviour
    {
        [SerializeField] private Toggle toggle = null;
        [SerializeField] private List<GameObject> toggledObjects = new List<GameObject>();

        private void Awake()
        {
            toggle.onValueChanged.AddListener(OnToggleValueChaged);
        }

        private void OnToggleValueChaged(bool isOn)
        {
            foreach (var toggledObject in toggledObjects)
            {
                toggledObject.SetActive(isOn);
            }
        }
    }
}
