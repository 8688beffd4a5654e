/*
 * Shows or hides one GameObject to mirror a toggle, inverted when isInverse is set. The item
 * changes only when the toggle's value changes, not at Awake.
 */
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
namespace TorroLor.Clans.View.Common
{
    public class ToggledItem : MonoBehaviour
    {
        [SerializeField] private Toggle toggle = null;
        [SerializeField] private GameObject item = null;
        [SerializeField] private bool isInverse = false;

        private void Awake()
        {
            toggle.onValueChanged.AddListener(OnToggleValueChaged);
        }

        private void OnToggleValueChaged(bool isOn)
        {
            var enableItem = isInverse ? !isOn : isOn;
            item.SetActive(enableItem);
        }
    }
}
