/*
 * Shows one Effect in the tray. Setting Effect picks the icon from the atlas by TrayIconName and
 * writes the effect name with its time left as HH:MM:SS. The tray's per-second tick calls
 * UpdateDescription to keep the countdown current. A null effect clears both the icon and the
 * text.
 */
using UnityEngine;
using UnityEngine.UI;
using DrasaRa.Common;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;

namespace DrasaRa.Bathyscapher.Presentation.UI.GameScene.EventTray {
  
  [RequireComponent(typeof(RectTransform))]
  public sealed class EffectTrayItem : TrayItem {
    
    private Effect effect;

    public Effect Effect {
      get => effect;
      set {
        effect = value;
        UpdateView();
      }
    }

    public override void UpdateDescription() {
      if (Effect == null) {
        return;
      }
      descriptionText.text = string.Format("{0}\n{1}",
          Effect.Name.ToUpperInvariant(),
          TimeUtils.SecondsToHHMMSS(Effect.condition.TimeLeft));
    }

    private void UpdateView() {
      if (Effect == null) {
        iconImage.sprite = null;
        descriptionText.text = string.Empty;
        return;
      }

      // Without an atlas, the icon keeps whatever sprite it already had.
      if (atlas != null) {
        iconImage.sprite = atlas[Effect.TrayIconName];
      }

      UpdateDescription();
    }
    
  }
  
}
