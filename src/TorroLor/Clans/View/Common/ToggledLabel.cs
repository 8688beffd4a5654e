/*
 * Colours a text label to mirror a toggle: activeColor when on and inactiveColor when off. The
 * colour is applied only when the toggle's value changes, not at Awake.
 */
using TorroLor.Utils;
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
namespace TorroLor.Clans.View.Common
{
    public class ToggledLabel : MonoBehaviour
    {
        [SerializeField] private Toggle toggle = null;
        [SerializeField] private Text textLabel = null;
        
        [SerializeField] private Color inactiveColor = ColorUtils.FromHex(0x382E28FF);
        [SerializeField] private Color activeColor = ColorUtils.FromHex(0x8D2109FF);

        private void Awake()
        {
            toggle.onValueChanged.AddListener(OnToggleValueChanged);
        }

        private void OnToggleValueChanged(bool isOn)
        {
            textLabel.color = isOn ? activeColor : inactiveColor;
        }
    }
}
