/*
 * Shows the accelerator's multiplier as "×N" and an info line beneath it. The info line reads
 * "BOOST", or the accelerator's Timer while the button is in the Work state. UpdateView recolours
 * the text and divider and rewrites the multiplier only when the button state changes. In Work,
 * Update rewrites the timer text every frame. States up to Availability use the weak colour for
 * all three elements.
 */
using DrasaRa.Bathyscapher.Model.Gaming.Boosting;
using DrasaRa.Common;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.GameScene.Boost {
  
  public class BoostInfoController : MonoBehaviour {

    private const string boostTemplate = "×{0}";
    
    [SerializeField] private BoostButtonController buttonController;
    [SerializeField] private Text boostText;
    [SerializeField] private Image divider;
    [SerializeField] private Text infoText;

    [SerializeField] private Color weakColor = ColorUtils.FromHex(0xA09DA6FF);
    [SerializeField] private Color boostDefaultColor = Color.white;
    [SerializeField] private Color dividerDefaultColor = ColorUtils.FromHex(0x3EDB85FF);
    [SerializeField] private Color infoDefaultColor = ColorUtils.FromHex(0x3EDB85FF);

    private Accelerator accelerator;
    private BoostButtonController.State currentState;
    
    #region Properties ///////////////////////////////////////////////////

    public Accelerator Accelerator {
      get => accelerator;
      set {
        accelerator = value;
        // Resetting to Undefined makes the next Update treat the button state as changed and call
        // UpdateView for the new accelerator.
        currentState = BoostButtonController.State.Undefined;
      }
    }
    
    #endregion
    
    #region Unity Lifecycle //////////////////////////////////////////////////

    private void Update() {
      if (accelerator == null) {
        return;
      }

      var buttonState = buttonController.GetCurrentState();
      if (currentState != buttonState) {
        currentState = buttonState;
        UpdateView();
      }

      if (currentState == BoostButtonController.State.Work) {
        float timer = accelerator.Timer;

        string infoString = null;
        // The format keeps the text short: 123.7 becomes "123" because the int cast truncates,
        // 42.5 becomes "42.50" and 7.25 becomes "7.250".
        if (timer < 100f) {
          if (timer >= 10f) {
            infoString = timer.ToString("00.00");
          }
          else {
            infoString = timer.ToString("0.000");
          }
        }
        else {
          infoString = ((int)timer).ToString();
        }
        
        infoText.text = infoString;
      }
    }

    private void OnEnable() {
      // Refreshes the view in the same frame the object is enabled.
      Update();
    }

    private void OnDisable() {
      // Forces UpdateView on the first Update after the object is re-enabled.
      currentState = BoostButtonController.State.Undefined;
    }
    
    #endregion
    #region Modyfiers ////////////////////////////////////////////////////

    private void UpdateView() {
      // The int cast truncates, so a multiplier of 2.9 shows as "×2". The value is only read on
      // state changes.
      boostText.text = string.Format(boostTemplate, (int)accelerator.CurrentMultiplier);

      if (currentState <= BoostButtonController.State.Availability) {
        boostText.color = weakColor;
        divider.color = weakColor;
        infoText.color = weakColor;
      }
      else {
        boostText.color = boostDefaultColor;
        divider.color = dividerDefaultColor;
        infoText.color = infoDefaultColor;
      }

      // Only non-Work states get the fixed label, because in Work, Update overwrites infoText each
      // frame.
      if (currentState != BoostButtonController.State.Work) {
        infoText.text = "BOOST";
      }
    }
    
    #endregion
    
  }
  
}
