/*
 * Switches an input block between a normal look and an error look. IsError recolours the title,
 * sets the input field's IsOnError and shows or hides the error text container, while ErrorMessage
 * writes the error label.
 */
using TorroLor.Utils;
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
namespace TorroLor.Clans.View.Common
{
    public class ErrorInputView : MonoBehaviour
    {
        [SerializeField] private Text title = null;
        
        [SerializeField] private StateExtendedInputField inputField = null;
        
        [SerializeField] private GameObject errorTextContainer = null;
        [SerializeField] private Text errorText = null;

        [SerializeField] private Color titleNormalColor = ColorUtils.FromHex(0xFFFFFFFF);
        [SerializeField] private Color titleErrorColor = ColorUtils.FromHex(0x8D2109FF);

        [SerializeField] private Color inputFieldTextNormalColor = ColorUtils.FromHex(0x382E28FF);
        [SerializeField] private Color inputFieldTextErrorColor = ColorUtils.FromHex(0x8D2109FF);

        private bool isError = false;

        public bool IsError
        {
            get { return isError;}
            set
            {
                // Equal values return early, so the views are restyled only on a real change;
                // until then they keep the state set in the scene or prefab.
                if (value == isError)
                {
                    return;
                }
                isError = value;
                UpdateValues();
            }
        }

        private string errorMessage;
        public string ErrorMessage
        {
            get { return errorMessage; }
            set
            {
                // The label is written whatever isError is, but it is only visible while the error
                // container is active.
                if (value == errorMessage)
                {
                    return;
                }
                errorMessage = value;
                errorText.text = errorMessage;
            }
        }
        
        private void UpdateValues()
        {
            title.color = isError ? titleErrorColor : titleNormalColor;
            inputField.IsOnError = isError;
            errorTextContainer.SetActive(isError);
        }
    }
}
