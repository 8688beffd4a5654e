/*
 * Keeps the sibling Graphic's raycastTarget equal to the Button's interactable flag, polling every
 * frame and writing only on change. forceUdpate makes the first Update write even when the cached
 * false already matches.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TorroLor.Clans.Components
{
    [RequireComponent(typeof(Button), typeof(Graphic))]
    // ReSharper disable once InconsistentNaming
    class ButtonRaycastTargetSwitcher : MonoBehaviour
    {
        private Button button;
        private Graphic graphic;
        private bool interactable;
        private bool forceUdpate = true;

        private void Awake()
        {
            button = GetComponent<Button>();
            graphic = GetComponent<Graphic>();
        }

        private void Update()
        {
            if (button.interactable != interactable || forceUdpate)
            {
                forceUdpate = false;
                interactable = button.interactable;
                graphic.raycastTarget = interactable;
            }
        }
    }
}
